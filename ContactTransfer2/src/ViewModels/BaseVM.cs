/*
 * Base of the screen view-models: it raises PropertyChanged through SetField, holds the help text
 * and shared colours, and keeps in Statics the state that the screens of a transfer share. That
 * state covers the picked contacts and files, the current S3 job, the job type and the counts of
 * files moved. Statics is static, so its values outlive each screen and stay until they are
 * overwritten.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using CVData.Contracts.Models.S3;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class BaseVM : INotifyPropertyChanged
    {
        public static Dictionary<string, string> ReplaceMapColorBGDark = CVColors.ReplaceMapColorBtnBG("BAE3D8");
        public static Dictionary<string, string> ReplaceMapColorBtnBG = CVColors.ReplaceMapColorBtnBG("4D80E4");
        public static Color AppMainColor = Color.FromHex("#2499CE");

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old one by default
        /// equality. The property name comes from the calling member, so call this only from the
        /// property's own setter.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public string HelpTitle { get; set; }
        /// <summary>
        /// "N/A" means the screen has no help, which hides the help button.
        /// </summary>
        public string HelpMessage { get; set; } = "N/A";

        /// <summary>
        /// State shared by the screens of a transfer.
        /// </summary>
        public static class Statics
        {
            public static ObservableCollection<Grouping<string, ContactVM>> Contacts { get; set; }
            /// <summary>
            /// Builds a new flat list on each read, and an empty one when Contacts is null. Adding
            /// or removing items in it doesn't change the groups.
            /// </summary>
            public static List<ContactVM> ContactsList => Contacts?.SelectMany(x => x).ToList() ?? new List<ContactVM>();
            public static ObservableCollection<FileVM> Files { get; set; }
            public static Constants.FileType FileType { get; set; }
            public static bool PickingFiles { get; set; }
            public static bool OkNonWifi { get; set; }
            public static S3JobData CurrentJob { get; set; }
            /// <summary>
            /// 'S' for a send, 'R' for a receive, as stored with the job id.
            /// </summary>
            public static char LastJobType { get; set; }
            public static List<UserAction> UserActions { get; } = new List<UserAction>();

            /// <summary>
            /// Called whenever a file count below changes.
            /// </summary>
            public static Action OnUpdate { get; set; }

            static int _NoOfFilesUploaded;
            /// <summary>
            /// Each set, even to the same value, calls OnUpdate, so a listening screen refreshes
            /// for every file.
            /// </summary>
            public static int NoOfFilesUploaded
            {
                get => _NoOfFilesUploaded;
                set { _NoOfFilesUploaded = value; OnUpdate?.Invoke(); }
            }

            static int _NoOfFilesReceived;
            public static int NoOfFilesReceived
            {
                get => _NoOfFilesReceived;
                set { _NoOfFilesReceived = value; OnUpdate?.Invoke(); }
            }
        }
    }
}
