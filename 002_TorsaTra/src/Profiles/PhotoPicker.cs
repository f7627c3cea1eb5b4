/*
 * Lets the user choose a JPEG or PNG through the Win32 open-file dialog and passes the decoded
 * texture, or null, to a callback. Pick calls WindowsFileDialog.Open, which blocks until the
 * dialog closes, and then LoadFile checks the file size, decodes the bytes and hands the texture
 * to Downscale. Downscale shrinks any image whose longest side exceeds 2048 pixels by drawing it
 * into a temporary render texture and reading the pixels back, then destroys the full-size
 * texture. A cancelled dialog, an oversized or undecodable file, or an IOException all yield null.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Profiles
{
    /// <summary>
    /// Opens the Windows image file dialog and delivers the chosen picture, decoded and downscaled.
    /// </summary>
    public static class PhotoPicker
    {
        /// <summary>
        /// Upper bound in pixels for the longer side of a returned texture.
        /// </summary>
        const int MaxDecodedSize = 2048;
        /// <summary>
        /// 25 MiB; larger files are rejected before any bytes are read.
        /// </summary>
        const long MaxFileBytes = 25L * 1024 * 1024;

        public static void Pick(string title, Action<Texture2D> onPicked)
        {
            string path = WindowsFileDialog.Open(title);
            // The callback runs synchronously, straight after the dialog closes, with null for a
            // cancelled dialog.
            onPicked(string.IsNullOrEmpty(path) ? null : LoadFile(path));
        }

        static Texture2D LoadFile(string path)
        {
            try
            {
                // A client-side cap: it stops an accidentally huge picture stalling the load.
                if (new FileInfo(path).Length > MaxFileBytes)
                    return null;

                // The 2 by 2 size is a placeholder; on success LoadImage resizes the texture to
                // the image's own dimensions.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (texture.LoadImage(File.ReadAllBytes(path), markNonReadable: false))
                    return Downscale(texture);

                // A failed decode destroys the placeholder texture and falls through to return
                // null.
                UnityEngine.Object.Destroy(texture);
            }
            catch (IOException exception)
            {
                // The IOException is logged and the method returns null.
                Debug.LogWarning($"[{nameof(PhotoPicker)}] Could not read {path}: {exception.Message}");
            }
            return null;
        }

        /// <summary>A 12 MP picture is ~48 MB of pixels before it is even cropped, so bring it down first.</summary>
        static Texture2D Downscale(Texture2D texture)
        {
            int longest = Mathf.Max(texture.width, texture.height);
            if (longest <= MaxDecodedSize)
                return texture;

            // Example: 4000 by 3000 gives scale 0.512 and a 2048 by 1536 result; Max(1, ...) stops
            // a very thin image rounding to zero.
            float scale = (float)MaxDecodedSize / longest;
            int width = Mathf.Max(1, Mathf.RoundToInt(texture.width * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(texture.height * scale));

            var target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
            var previous = RenderTexture.active;
            try
            {
                Graphics.Blit(texture, target);
                // ReadPixels copies from whichever render texture is active, so target has to be
                // made active first.
                RenderTexture.active = target;

                var small = new Texture2D(width, height, TextureFormat.RGBA32, false);
                small.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                small.Apply(updateMipmaps: false, makeNoLongerReadable: false);
                return small;
            }
            finally
            {
                // After a downscale the previous active render texture is restored and the input
                // texture destroyed, whether or not the copy succeeded, so callers must not use
                // the texture they passed in.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
                UnityEngine.Object.Destroy(texture);
            }
        }

        /// <summary>
        /// Windows-only file dialog through comdlg32.dll.
        /// </summary>
        static class WindowsFileDialog
        {
            const int FileMustExist = 0x00001000;
            const int PathMustExist = 0x00000800;
            const int NoChangeDir = 0x00000008;
            const int Explorer = 0x00080000;
            /// <summary>
            /// Capacity, in characters, of the buffer that receives the chosen path.
            /// </summary>
            const int PathBuffer = 520;

            [DllImport("comdlg32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            static extern bool GetOpenFileName([In, Out] OpenFileName dialog);

            [DllImport("user32.dll")]
            static extern IntPtr GetActiveWindow();

            public static string Open(string title)
            {
                // The filter follows the Win32 form of display-name and pattern pairs separated by
                // nulls and closed by a double null, filterIndex is one-based, and the null-filled
                // file string is the buffer the dialog writes the path into.
                var dialog = new OpenFileName
                {
                    owner = GetActiveWindow(),
                    filter = "Images (*.jpg;*.jpeg;*.png)\0*.jpg;*.jpeg;*.png\0\0",
                    filterIndex = 1,
                    file = new string('\0', PathBuffer),
                    maxFile = PathBuffer,
                    fileTitle = new string('\0', 128),
                    maxFileTitle = 128,
                    title = title,
                    flags = FileMustExist | PathMustExist | NoChangeDir | Explorer,
                };

                // False on cancel or error; both become null.
                if (!GetOpenFileName(dialog))
                    return null;

                // Strips the unused null padding after the path.
                return dialog.file.TrimEnd('\0');
            }

            /// <summary>
            /// Field order and types must match the native OPENFILENAMEW layout, because sequential
            /// marshalling copies fields in declaration order.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            class OpenFileName
            {
                /// <summary>
                /// Computed from the managed layout so the size Win32 reads always matches the
                /// fields declared below.
                /// </summary>
                public int structSize = Marshal.SizeOf(typeof(OpenFileName));
                public IntPtr owner = IntPtr.Zero;
                public IntPtr instance = IntPtr.Zero;
                public string filter = null;
                public string customFilter = null;
                public int maxCustomFilter = 0;
                public int filterIndex = 0;
                public string file = null;
                public int maxFile = 0;
                public string fileTitle = null;
                public int maxFileTitle = 0;
                public string initialDir = null;
                public string title = null;
                public int flags = 0;
                public short fileOffset = 0;
                public short fileExtension = 0;
                public string defaultExtension = null;
                public IntPtr customData = IntPtr.Zero;
                public IntPtr hook = IntPtr.Zero;
                public string templateName = null;
                public IntPtr reserved = IntPtr.Zero;
                public int reserved2 = 0;
                public int flagsEx = 0;
            }
        }
    }
}
