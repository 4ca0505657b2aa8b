using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContactTransfer2.Helpers;

namespace ContactTransfer2.DepServices
{
    /// <summary>
    /// The platform's gallery, photo picker and push token.
    /// </summary>
    public interface IPhotoUtils
    {
        bool CheckPermissions(int type);
        /// <summary>
        /// Asks the user; the answer arrives as a PermissionMSG with the storage request code.
        /// </summary>
        void GetPhotosPermission();
        Task<List<Models.File>> GetSelectedPhotos(Constants.FileType fileType);
        string GetPushToken();
        /// <summary>
        /// Where received files are written, ending with a path separator.
        /// </summary>
        string GetGalleryPath();
        void SavePhoto(string path, string name);
        void SaveVideo(string path, string name);
        void SavePhotoStream(Stream stream, Constants.FileType fileType, string name);
        void CleanUpTempFiles();
    }
}
