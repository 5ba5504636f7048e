// Stand-in for the Revit API (RevitAPI.dll): transactions. Changes to a document are made between
// Start and Commit; Commit raises DocumentChanged, RollBack (or Dispose while started) undoes them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            _document = document;
        }

        public TransactionStatus Start()
        {
            _document.StartTransaction();
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            _document.CommitTransaction();
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            _document.RollBackTransaction();
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies the element's entry as a new element (new id and unique id). The model keeps no
        /// geometry, so the translation moves nothing.
        /// </summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            var data = (JObject)document.GetElement(elementToCopy).Data.DeepClone();
            data.Remove("id");
            data.Remove("uniqueId");
            return new List<ElementId> { document.Add(data).Id };
        }
    }
}
