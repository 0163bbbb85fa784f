// Stand-in for the DependencyService implementations of the phone's project: files live in the
// data folder, "opened" files are printed, and the gallery picker reads paths at the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace StandIn.Platform
{
    internal static class PlatformDependencies
    {
        public static void Register()
        {
            DependencyService.RegisterSingleton<IFileManager>(new FileManager());
            DependencyService.RegisterSingleton<INotificationHelper>(new NotificationHelper());
            App.ScreenWidth = Device.Info.ScaledScreenSize.Width;
            Xamarin.Auth.Presenters.OAuthLoginPresenter.Redirected = Ralvavik.Belnetix.Moo.OAuthManager.OnAuthCompleted;
        }

        private class FileManager : IFileManager
        {
            private static readonly string[] Images = { ".jpg", ".jpeg", ".png", ".gif" };
            private static readonly string[] Videos = { ".mp4", ".mov" };

            public async void SelectMultipleMedia(AddAttachmentLocationEnum location)
            {
                var app = (App)Application.Current;
                MessagingCenter.Send(app, MessagingCenterKeys.FileSelectionStarted);
                var answer = await Screen.Ask("[gallery] paths of the files to add, separated by ';' (blank: none)") ?? "";
                var files = answer.Split(';').Select(p => p.Trim()).Where(File.Exists).Select(p => new UploadAttachmentModel
                {
                    Bytes = File.ReadAllBytes(p),
                    FileName = Path.GetFileName(p),
                    Type = Images.Contains(Path.GetExtension(p).ToLowerInvariant()) ? FileType.Image
                        : Videos.Contains(Path.GetExtension(p).ToLowerInvariant()) ? FileType.Video : FileType.File
                }).ToList();
                MessagingCenter.Send(app, MessagingCenterKeys.FileSelectionEnded);
                var key = location == AddAttachmentLocationEnum.Message ? MessagingCenterKeys.SelectedFilesFromIntentForMessages
                    : location == AddAttachmentLocationEnum.Problem ? MessagingCenterKeys.SelectedFilesFromIntentForFeedback
                    : MessagingCenterKeys.SelectedFilesFromIntentForTimeline;
                MessagingCenter.Send(app, key, files);
            }

            public IEnumerable<string> GetAllowedFileExtensions()
            {
                return new[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt" };
            }

            public string DownloadLocation()
            {
                return "Downloads";
            }

            public void OpenFile(string folderName, string fileName)
            {
                Screen.Print("[open] " + Path.Combine(PhonePlatform.DataFolder, folderName, fileName));
            }

            public Task SaveAndOpenMedia(byte[] bytes, string fileName, bool isImage)
            {
                var folder = Path.Combine(PhonePlatform.DataFolder, DownloadLocation());
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, fileName), bytes);
                OpenFile(DownloadLocation(), fileName);
                return Task.CompletedTask;
            }
        }

        private class NotificationHelper : INotificationHelper
        {
            private bool _registered;

            public bool IsRegisteredForNotifications()
            {
                return _registered;
            }

            public void RegisterForNotification()
            {
                _registered = true;
                Screen.Print("[notifications] allowed");
            }
        }
    }
}
