/*
 * Gathers the active Revit model (and optionally its loaded links) as local files, uploads each
 * one to Firebase Storage under the user's models folder, and then tells the backend that
 * publishing finished. Publish resolves the files through GetLocalFiles. Cloud models are found in
 * Revit's local collaboration cache, located by GetCloudModelCacheRoot from Revit.ini or default
 * folders. Server-hosted central models are first copied to the temp folder. The upload runs
 * inside a modal loading form, and every file in one run shares a generated upload group id that
 * links the storage metadata, the completion call and the attach screen.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Firebase.Storage;
using LAYER.Accessors;
using LAYER.Common.Logger;
using LAYER.DataContracts.Revit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Layer.Common.DataContracts.Enums;

namespace LAYER.Services
{
    public class PublishModelService
    {
        /// <summary>
        /// Replaced on every Publish call; its token is handed to each upload so a cancel stops the
        /// running PutAsync.
        /// </summary>
        private static CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Win32 ini reader; it returns the number of characters copied into the buffer, and 0 when
        /// the key is absent, because the default value passed in is empty.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, uint size, string filePath);

        /// <summary>
        /// Returns Failed on a non-OK dialog result, on a non-200 completion response, or on any
        /// exception. This includes failures surfaced through the blocking Result calls.
        /// </summary>
        public Result Publish(bool includeLinks, ExternalCommandData commandData)
        {
            const int loadingTimeMs = 1000;

            try
            {
                _cancelTokenSource = new CancellationTokenSource();
                var uiApp = commandData.Application;

                // Enumerating here runs GetLocalFiles' projection, including any CopyModel of
                // server models, and keeps only entries whose IsExist returns true.
                var localFiles = GetLocalFiles(includeLinks, uiApp).Where(lf => lf.IsExist()).ToList();

                // One id per publish run; it tags every uploaded file and is later passed to the
                // attach screen.
                var uploadGroupId = Guid.NewGuid();

                using (var loadingForm = new LoadingForm("Publishing...", PublishAction(localFiles, _cancelTokenSource, uploadGroupId, loadingTimeMs)))
                {
                    loadingForm.StartPosition = FormStartPosition.CenterScreen;

                    var result = loadingForm.ShowDialog();

                    if (result != DialogResult.OK)
                    {
                        TaskDialog.Show("Error", "Failed to publish model.");

                        return Result.Failed;
                    }

                    // The storage paths sent here mirror the upload layout
                    // models/{LocalId}/{name}, and the main model is identified as the first
                    // non-linked file.
                    var publishResult = ModelAccessor.PostRevitPublishCompletedAsync(
                            App.UserContext.LocalId,
                            localFiles.Select(f => $"models/{App.UserContext.LocalId}/{f.Name}").ToArray(),
                            uploadGroupId,
                            localFiles.FirstOrDefault(f => !f.IsLinked).Name)
                        .Result;

                    if (publishResult.StatusCode == HttpStatusCode.OK)
                    {
                        TaskDialog.Show(
                            "Info",
                            "Model(s) uploaded successfully. Click OK to continue with model publishing in Layer.",
                            TaskDialogCommonButtons.Ok);

                        App.Instance.BrowserPanel.ShowModelAttachScreen(uploadGroupId);
                    }
                    else
                    {
                        return Result.Failed;
                    }

                    return Result.Succeeded;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("CmdPublishModel error", TraceEventType.Critical, ex);

                Logger.IntercomLog("CmdPublishModel error", App.Instance.ProjectId, IntercomEvent.Exception, ex);

                return Result.Failed;
            }
        }

        /// <summary>
        /// Builds the work the loading form runs: files upload one after another, each call
        /// blocking until its upload ends, and a final sleep of the given milliseconds follows the
        /// last one.
        /// </summary>
        private Action PublishAction(ICollection<LocalFile> localFiles, CancellationTokenSource cancelTokenSource, Guid uploadGroupId, int sleep)
        {
            return () =>
            {
                // The token factory reads App.UserContext.Token on each request. The HTTP timeout
                // is 9 minutes per request.
                var storageOptions = new FirebaseStorageOptions
                {
                    AuthTokenAsyncFactory = () => Task.FromResult(App.UserContext.Token),
                    ThrowOnCancel = true,
                    CustomMetaData = new FirebaseCustomMetaData
                    {
                        IsForgeModel = true,
                        UploadGroupId = uploadGroupId
                    },
                    HttpClientTimeout = new TimeSpan(0, 9, 0)
                };

                foreach (var localFile in localFiles)
                {
                    // FileShare.ReadWrite lets the stream open even when another handle already
                    // has the file open for writing.
                    using(var fileStream = new FileStream(localFile.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // For example, LocalId "u1" and file "A.rvt" upload to models/u1/A.rvt.
                        var upload = new FirebaseStorage("<firebase-storage-bucket>", storageOptions)
                           .Child("models")
                           .Child(App.UserContext.LocalId)
                           .Child(Path.GetFileName(localFile.Name))
                           .PutAsync(fileStream, cancelTokenSource.Token);

                        // Progress is only logged; the dialog is not updated from here.
                        upload.Progress.ProgressChanged += (s, e) =>
                        {
                            Logger.Log($"Upload progress for file {localFile.Path}: {e.Percentage}", TraceEventType.Information);
                        };

                        // Blocking here makes uploads strictly sequential and lets upload
                        // exceptions propagate out of the action.
                        upload.GetAwaiter().GetResult();
                    }
                }
                Thread.Sleep(sleep);
            };
        }

        /// <summary>
        /// The Select is lazy, so path resolution and copying happen only when the caller
        /// enumerates the result, once per enumeration.
        /// </summary>
        private IEnumerable<LocalFile> GetLocalFiles(bool includeLinks, UIApplication uIApplication)
        {
            var mainDocument = uIApplication.ActiveUIDocument.Document;

            var docs = new List<Document>();

            if (includeLinks)
            {
                // Links that are not loaded return a null document and are dropped.
                docs.AddRange(new List<Document>(new FilteredElementCollector(mainDocument)
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .Select(rli => rli.GetLinkDocument())
                    .Where(doc => doc != null))
                    .ToList());
            }

            // The main document is added after all links, so it is the last entry.
            docs.Add(mainDocument);

            return docs.Select(doc =>
            {
                string fullPath = null;

                LocalFile localFile = null;

                if (doc.IsWorkshared)
                {
                    dynamic centralModelPath = doc.GetWorksharingCentralModelPath();

                    // centralModelPath is dynamic, so CloudPath, ServerPath and the GUID methods
                    // are bound at runtime.
                    if (centralModelPath.CloudPath)
                    {
                        var cloudCacheRootPath = GetCloudModelCacheRoot(uIApplication);

                        var userFolder = uIApplication.Application.LoginUserId;

                        // With root C:\Cache, user "jdoe", project P and model M, a host model
                        // maps to C:\Cache\jdoe\P\M.rvt and a linked one to
                        // C:\Cache\jdoe\P\LinkedModels\M.rvt.
                        fullPath = Path.Combine(cloudCacheRootPath, userFolder, $"{centralModelPath.GetProjectGUID()}");

                        if (doc.IsLinked)
                        {
                            fullPath = Path.Combine(fullPath, "LinkedModels", $"{centralModelPath.GetModelGUID()}.rvt");
                        }
                        else
                        {
                            fullPath = Path.Combine(fullPath, $"{centralModelPath.GetModelGUID()}.rvt");
                        }

                        localFile = new LocalFile(Path.GetFileName(doc.PathName), fullPath, doc.IsLinked);
                    }
                    else if (!centralModelPath.ServerPath)
                    {
                        // A file-based central model is read from the document's own path.
                        localFile = new LocalFile(Path.GetFileName(doc.PathName), doc.PathName, doc.IsLinked);
                    }
                    else
                    {
                        fullPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(ModelPathUtils.ConvertModelPathToUserVisiblePath(centralModelPath)));

                        // Overwrites any earlier copy of the same name in the temp folder.
                        uIApplication.Application.CopyModel(centralModelPath, fullPath, true);

                        localFile = new LocalFile(Path.GetFileName(ModelPathUtils.ConvertModelPathToUserVisiblePath(centralModelPath)), fullPath, doc.IsLinked);
                    }
                }
                else
                {
                    localFile = new LocalFile(Path.GetFileName(doc.PathName), doc.PathName, doc.IsLinked);
                }

                return localFile;
            });
        }

        /// <summary>
        /// Tries each Revit.ini candidate in order and uses the first configured CacheLocation,
        /// appending "Autodesk Revit {number}\CollaborationCache". Otherwise it returns the default
        /// LocalAppData cache if that folder exists, else the number-based fallback path without
        /// checking it.
        /// </summary>
        private string GetCloudModelCacheRoot(UIApplication uIApplication)
        {
            var versionName = uIApplication.Application.VersionName;

            var versionNumber = uIApplication.Application.VersionNumber;

            var appDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Distinct drops the second path when VersionName already equals "Autodesk Revit
            // {number}".
            foreach (var iniPath in new[]
            {
                Path.Combine(appDataRoot, "Autodesk", "Revit", versionName, "Revit.ini"),
                Path.Combine(appDataRoot, "Autodesk", "Revit", $"Autodesk Revit {versionNumber}", "Revit.ini")
            }.Distinct())
            {
                if (!File.Exists(iniPath))
                {
                    continue;
                }

                var configuredCacheRoot = ReadIniValue("CloudModelCache", "CacheLocation", iniPath);

                if (string.IsNullOrWhiteSpace(configuredCacheRoot))
                {
                    // A second lookup with a differently cased key name.
                    configuredCacheRoot = ReadIniValue("CloudModelCache", "Cachelocation", iniPath);
                }

                if (!string.IsNullOrWhiteSpace(configuredCacheRoot))
                {
                    Logger.Log($"Using cloud cache root from Revit.ini ({iniPath}): {configuredCacheRoot}", TraceEventType.Information);
                    // For example, CacheLocation " D:\RC " with version 2024 gives D:\RC\Autodesk
                    // Revit 2024\CollaborationCache.
                    return Path.Combine(configuredCacheRoot.Trim(), $"Autodesk Revit {versionNumber}", "CollaborationCache");
                }
            }

            var localApplicationDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var defaultCacheRoot = Path.Combine(localApplicationDataRoot, "Autodesk", "Revit", versionName, "CollaborationCache");

            if (Directory.Exists(defaultCacheRoot))
            {
                Logger.Log($"Using default cloud cache root: {defaultCacheRoot}", TraceEventType.Information);
                return defaultCacheRoot;
            }

            var fallbackCacheRoot = Path.Combine(localApplicationDataRoot, "Autodesk", "Revit", $"Autodesk Revit {versionNumber}", "CollaborationCache");
            Logger.Log($"Using fallback cloud cache root: {fallbackCacheRoot}", TraceEventType.Information);
            return fallbackCacheRoot;
        }

        private string ReadIniValue(string section, string key, string iniPath)
        {
            var buffer = new StringBuilder(1024);
            // Values longer than the 1024-character buffer are cut to fit.
            var charsRead = GetPrivateProfileString(section, key, string.Empty, buffer, (uint)buffer.Capacity, iniPath);

            // Missing keys and missing sections both yield an empty string.
            return charsRead > 0 ? buffer.ToString() : string.Empty;
        }
    }
}
