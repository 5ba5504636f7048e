// Stand-in for the Revit API (RevitAPI.dll): the application opens JSON model files and raises the
// document events. A host creates it with new Application().
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public DocumentSet Documents { get; } = new DocumentSet();

        public string VersionNumber => "2024";

        public string VersionName => "Revit 2024";

        public string LoginUserId => Environment.UserName;

        /// <summary>
        /// Reads the model file and raises DocumentOpened.
        /// </summary>
        public Document OpenDocumentFile(string modelPath)
        {
            var document = new Document(this, modelPath, false);
            Documents.Items.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
            return document;
        }

        public void CopyModel(ModelPath source, string destFilePath, bool overwrite)
        {
            System.IO.File.Copy(ModelPathUtils.ConvertModelPathToUserVisiblePath(source), destFilePath, overwrite);
        }

        /// <summary>
        /// Host side: raises ApplicationInitialized, as when start-up has ended.
        /// </summary>
        public void RaiseApplicationInitialized()
        {
            ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
        }

        internal void Close(Document document)
        {
            Documents.Items.Remove(document);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args)
        {
            DocumentChanged?.Invoke(this, args);
        }
    }
}
