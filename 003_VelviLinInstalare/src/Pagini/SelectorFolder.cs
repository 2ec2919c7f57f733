/*
 * Shows the Windows folder picker through its COM interfaces and returns the chosen folder as a
 * file-system path. Alege sets the options, title, button label and starting folder, shows the
 * dialog owned by a window, and reads the result. ProbaConfigurare runs the same setup without
 * showing anything and returns the resulting option bits. CaleaPrinShell resolves a path through a
 * shell item. COM references are released with Marshal.ReleaseComObject once they have been used.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>
    /// Dialogul modern de Windows pentru alegerea unui folder (IFileOpenDialog cu FOS_PICKFOLDERS).
    /// Folosește doar shell32.dll și interfețele COM ale dialogului.
    /// </summary>
    internal static partial class SelectorFolder
    {
        /// <summary>
        /// Option bits ORed into the dialog's existing options: pick folders, accept only
        /// file-system items, require an existing path, and leave the process working directory
        /// unchanged.
        /// </summary>
        internal const uint FosPickFolders = 0x00000020;
        private const uint FosForceFileSystem = 0x00000040;
        private const uint FosPathMustExist = 0x00000800;
        private const uint FosNoChangeDir = 0x00000008;

        /// <summary>
        /// Asks GetDisplayName for a plain file-system path rather than a display or shell name.
        /// </summary>
        private const uint SigdnFileSysPath = 0x80058000;

        /// <summary>
        /// With InterfaceIsIUnknown the declaration order fixes each method's vtable slot.
        /// Reordering, removing or inserting members would make calls land on the wrong native
        /// methods.
        /// </summary>
        [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileDialog
        {
            /// <summary>
            /// PreserveSig makes Show return its HRESULT instead of throwing. Any nonzero value,
            /// such as the one returned when the user closes the dialog, is treated as no choice.
            /// </summary>
            [PreserveSig]
            int Show(IntPtr parent);

            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

            void SetFileTypeIndex(uint iFileType);

            void GetFileTypeIndex(out uint piFileType);

            void Advise(IntPtr pfde, out uint pdwCookie);

            void Unadvise(uint dwCookie);

            void SetOptions(uint fos);

            void GetOptions(out uint pfos);

            void SetDefaultFolder(IShellItem psi);

            void SetFolder(IShellItem psi);

            void GetFolder(out IShellItem ppsi);

            void GetCurrentSelection(out IShellItem ppsi);

            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            void GetFileName(
                [MarshalAs(UnmanagedType.LPWStr)] out string pszName);

            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

            void SetOkButtonLabel(
                [MarshalAs(UnmanagedType.LPWStr)] string pszText);

            void SetFileNameLabel(
                [MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

            void GetResult(out IShellItem ppsi);

            void AddPlace(IShellItem psi, int fdap);

            void SetDefaultExtension(
                [MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

            void Close(int hr);

            void SetClientGuid(ref Guid guid);

            void ClearClientData();

            void SetFilter(IntPtr pFilter);
        }

        /// <summary>
        /// The same slot-order rule applies here: the members must stay in this exact sequence.
        /// </summary>
        [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(
                IntPtr pbc,
                ref Guid bhid,
                ref Guid riid,
                out IntPtr ppv);

            void GetParent(out IShellItem ppsi);

            void GetDisplayName(
                uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

            void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

            void Compare(IShellItem psi, uint hint, out int piOrder);
        }

        /// <summary>
        /// Returns an HRESULT, and item is usable only when it is 0.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(
            string path, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IShellItem item);

        /// <summary>Întoarce folderul ales sau null dacă utilizatorul a renunțat.</summary>
        public static string Alege(Window proprietar, string titlu, string folderInitial)
        {
            var dialog = (IFileDialog)new FileOpenDialogRcw();
            try
            {
                // The current options are read first and extended, so the dialog keeps its default
                // flags alongside the added ones.
                dialog.GetOptions(out var optiuni);
                dialog.SetOptions(
                    optiuni | FosPickFolders | FosForceFileSystem | FosPathMustExist | FosNoChangeDir);
                dialog.SetTitle(titlu);
                dialog.SetOkButtonLabel("Alege folderul");

                // Walks up to the nearest existing ancestor. For example, if
                // "D:\Programe\VelviLin" does not exist but "D:\Programe" does, the dialog opens
                // there. If nothing exists, GetDirectoryName returns null at the root, the loop
                // stops and no starting folder is set.
                var folder = folderInitial;
                while (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    folder = Path.GetDirectoryName(folder);
                if (!string.IsNullOrEmpty(folder) &&
                    SHCreateItemFromParsingName(folder, IntPtr.Zero,
                        typeof(IShellItem).GUID, out var item) == 0)
                {
                    dialog.SetFolder(item);
                    // Only this code's reference is released after SetFolder; the dialog keeps
                    // whatever reference it took.
                    Marshal.ReleaseComObject(item);
                }

                // The owner's handle makes the dialog modal to that window. If the window has no
                // handle yet, Handle is zero and the dialog has no owner.
                var proprietarHwnd = new WindowInteropHelper(proprietar).Handle;
                if (dialog.Show(proprietarHwnd) != 0)
                    return null; // anulat

                dialog.GetResult(out var rezultat);
                try
                {
                    rezultat.GetDisplayName(SigdnFileSysPath, out var cale);
                    return cale;
                }
                finally
                {
                    Marshal.ReleaseComObject(rezultat);
                }
            }
            catch (Exception)
            {
                // Any COM failure while configuring, showing or reading the dialog is reported the
                // same way as a cancel.
                return null;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>Configurează dialogul fără să-l arate și întoarce opțiunile rezultate.</summary>
        internal static uint ProbaConfigurare(string folderInitial)
        {
            // Unlike Alege, this method does not walk up to an existing folder and does not catch
            // exceptions, so configuration failures reach the caller. Only a failed parse of the
            // path quietly skips SetFolder.
            var dialog = (IFileDialog)new FileOpenDialogRcw();
            try
            {
                dialog.GetOptions(out var optiuni);
                dialog.SetOptions(
                    optiuni | FosPickFolders | FosForceFileSystem | FosPathMustExist | FosNoChangeDir);
                dialog.SetTitle("Probă");
                dialog.SetOkButtonLabel("Probă");

                if (SHCreateItemFromParsingName(folderInitial, IntPtr.Zero,
                        typeof(IShellItem).GUID, out var item) == 0)
                {
                    dialog.SetFolder(item);
                    Marshal.ReleaseComObject(item);
                }

                // The options are read back after all configuration, so the caller sees the flags
                // the dialog actually holds.
                dialog.GetOptions(out var optiuniFinale);
                return optiuniFinale;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>Calea folderului așa cum o vede shell-ul sau null dacă nu poate fi deschis.</summary>
        internal static string CaleaPrinShell(string folder)
        {
            // Returns null when the shell cannot parse the path. Otherwise the item is released
            // after its path has been read.
            if (SHCreateItemFromParsingName(folder, IntPtr.Zero,
                    typeof(IShellItem).GUID, out var item) != 0)
                return null;

            try
            {
                item.GetDisplayName(SigdnFileSysPath, out var cale);
                return cale;
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }
    }
}
