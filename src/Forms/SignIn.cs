/*
 * Checks the typed fields, then asks the IUserManager resolved from the app container for a
 * UserContext, and passes the current App.UserContext in. Both sign-in paths pass their result to
 * OnSignInResult, the one place App.UserContext is replaced. The email path blocks the UI thread
 * on the request's Result until it ends. The Google path awaits, so the form stays responsive. A
 * null result keeps the form open for another try.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Firebase.Auth;
using LAYER.Common;
using LAYER.Contracts;
using Layer.Common.DataContracts;
using Unity;

namespace LAYER.Forms
{
    /// <summary>
    /// Signs the user in with email and password or through a provider. On success it sets
    /// App.UserContext and closes with OK; otherwise the message label tells why.
    /// </summary>
    public class SignIn : Form
    {
        public SignIn()
        {
            InitializeComponent();
            signInButton.BackColor = Configuration.LayerBgPrimaryColor;
            signInButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            signInButton.ForeColor = Configuration.LayerPrimaryColor;
        }

        /// <summary>
        /// Empty fields are refused here, before any request is sent.
        /// </summary>
        private void signInButton_Click(object sender, EventArgs e)
        {
            // Only the email is trimmed: an email of spaces is refused as empty, while a password
            // keeps its spaces exactly as typed.
            var email = emailTextBox.Text.Trim();
            var password = passwordTextBox.Text;

            if (string.IsNullOrEmpty(email))
            {
                messageLabel.Text = "Email is required.";
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                messageLabel.Text = "Password is required.";
                return;
            }

            // Task.Run keeps the request's continuations off this UI thread while it waits.
            var userManager = App.Instance.Container.Resolve<IUserManager>();
            // The click handler blocks here until the request finishes. An exception thrown inside
            // SignInUser reaches this line wrapped in an AggregateException.
            var userContext = Task.Run(() => userManager.SignInUser(App.UserContext, email, password)).Result;
            OnSignInResult(userContext);
        }

        private async void googleButton_Click(object sender, EventArgs e)
        {
            // The await resumes on the UI thread, so OnSignInResult can update the form's controls
            // afterwards.
            var userContext = await App.Instance.Container.Resolve<IUserManager>().SSOSignIn(App.UserContext, FirebaseProviderType.Google);
            OnSignInResult(userContext);
        }

        private void OnSignInResult(UserContext userContext)
        {
            // Null is the only failure signal, so both paths show the same email-and-password
            // message.
            if (userContext == null)
            {
                messageLabel.Text = "Sign-in failed. Check your email and password and try again.";
                return;
            }

            App.UserContext = userContext;
            // Setting DialogResult closes the modal form with OK, and only after the new context
            // is stored.
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.titleLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.messageLabel = new System.Windows.Forms.Label();
            this.signInButton = new System.Windows.Forms.Button();
            this.googleButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(17, 13);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(346, 25);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "SIGN IN TO YOUR LAYER ACCOUNT";
            this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // emailLabel
            // 
            this.emailLabel.Font = new System.Drawing.Font("Arial", 9F);
            this.emailLabel.Location = new System.Drawing.Point(17, 50);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(346, 18);
            this.emailLabel.TabIndex = 1;
            this.emailLabel.Text = "Email";
            // 
            // emailTextBox
            // 
            this.emailTextBox.Font = new System.Drawing.Font("Arial", 12F);
            this.emailTextBox.Location = new System.Drawing.Point(17, 70);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(346, 26);
            this.emailTextBox.TabIndex = 2;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Font = new System.Drawing.Font("Arial", 9F);
            this.passwordLabel.Location = new System.Drawing.Point(17, 106);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(346, 18);
            this.passwordLabel.TabIndex = 3;
            this.passwordLabel.Text = "Password";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Font = new System.Drawing.Font("Arial", 12F);
            this.passwordTextBox.Location = new System.Drawing.Point(17, 126);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(346, 26);
            this.passwordTextBox.TabIndex = 4;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // messageLabel
            // 
            this.messageLabel.Font = new System.Drawing.Font("Arial", 9F);
            this.messageLabel.ForeColor = Configuration.LayerPrimaryColorDarker;
            this.messageLabel.Location = new System.Drawing.Point(17, 160);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(346, 34);
            this.messageLabel.TabIndex = 5;
            // 
            // signInButton
            // 
            this.signInButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.signInButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.signInButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.signInButton.Location = new System.Drawing.Point(17, 200);
            this.signInButton.Name = "signInButton";
            this.signInButton.Size = new System.Drawing.Size(346, 44);
            this.signInButton.TabIndex = 6;
            this.signInButton.Text = "SIGN IN";
            this.signInButton.UseVisualStyleBackColor = false;
            this.signInButton.Click += new System.EventHandler(this.signInButton_Click);
            // 
            // googleButton
            // 
            this.googleButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.googleButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.googleButton.Font = new System.Drawing.Font("Arial", 12F);
            this.googleButton.Location = new System.Drawing.Point(17, 254);
            this.googleButton.Name = "googleButton";
            this.googleButton.Size = new System.Drawing.Size(346, 44);
            this.googleButton.TabIndex = 7;
            this.googleButton.Text = "Sign in with Google";
            this.googleButton.UseVisualStyleBackColor = true;
            this.googleButton.Click += new System.EventHandler(this.googleButton_Click);
            // 
            // SignIn
            // 
            this.AcceptButton = this.signInButton;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(380, 315);
            this.Controls.Add(this.googleButton);
            this.Controls.Add(this.signInButton);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.emailTextBox);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.titleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignIn";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sign In";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.TextBox emailTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button signInButton;
        private System.Windows.Forms.Button googleButton;
    }
}
