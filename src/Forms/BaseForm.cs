/*
 * Lets derived forms queue an action on their UI thread asynchronously.
 */
using System;
using System.Windows.Forms;

namespace LAYER.Forms
{
    public class BaseForm : Form
    {
        protected void InvokeUI(Action action)
        {
            this.BeginInvoke(new MethodInvoker(action));
        }
    }
}
