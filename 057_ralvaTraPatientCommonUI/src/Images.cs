using System.Windows;

namespace ralvaTra.Patient.CommonUI
{
    #region Images

    /// <summary>
    /// Links the image keys with <see cref="ResourceDictionary"/> unique keys declared in xaml code
    /// </summary>
    public class Images
    {
        #region public Resources

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey A16ImageKey
        {
            // Each access builds a new key. Keys compare equal by owner type and id, so a fresh
            // instance still finds the resource declared under the same type and id in XAML.
            get { return new ComponentResourceKey(typeof(Images), "A16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Lock24ImageKey
        {
            // The id string must equal the ResourceId used in the XAML declaration exactly; a
            // mismatch leaves the dynamic resource unresolved without an error.
            get { return new ComponentResourceKey(typeof(Images), "Lock24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Duplicate24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Duplicate24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to small logo image for tooltips
        /// </summary>
        public static ComponentResourceKey LogoSmallImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LogoSmallImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Export24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Export24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey FileReload24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "FileReload24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey FileSave24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "FileSave24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Home24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Home24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Scissors24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Scissors24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Cross24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Cross24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to seizure detection image for tooltips
        /// </summary>
        public static ComponentResourceKey SeizureDetectionKey
        {
            // Unlike most keys here, this id has no size or "Image" suffix, so XAML must use it
            // verbatim.
            get { return new ComponentResourceKey(typeof(Images), "SeizureDetection"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Zoom16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Zoom16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey PrivateMessage24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PrivateMessage24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Zoom24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Zoom24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey LeftArrow24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LeftArrow24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey RightArrow24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "RightArrow24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 64x64 image for tooltips
        /// </summary>
        public static ComponentResourceKey Help64ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Help64Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Settings16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Settings16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Wrench24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Wrench24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Settings24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Settings24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 64x64 image for tooltips
        /// </summary>
        public static ComponentResourceKey Warning64ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Warning64Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey Warning32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Warning32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey CopyAdd24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "CopyAdd24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey CheckMark24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "CheckMark24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey CheckMark32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "CheckMark32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Cancel16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Cancel16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Add24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Add24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Move24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Move24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Refresh24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Refresh24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey HotRefresh24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "HotRefresh24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Next24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Next24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Archive24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Archive24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 48x48 image for tooltips
        /// </summary>
        public static ComponentResourceKey Refresh48ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Refresh48Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Merge24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Merge24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Delete24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Delete24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Copy24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Copy24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Save24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Save24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Cancel24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Cancel24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Record24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Record24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Recorded24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Recorded24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Review24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Review24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Reviewed24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Reviewed24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Play24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Play24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Pause24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Pause24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey StepF24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "StepF24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey StepB24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "StepB24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey EditPatient24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "EditPatient24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey Patient32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Patient32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey InsertIntoReport24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "InsertIntoReport24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey PatientAdd32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PatientAdd32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey PatientAdd24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PatientAdd24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Resume16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Resume16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey PublishReport24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PublishReport24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey AddReport24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "AddReport24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Seizure24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Seizure24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey CollapsePanel24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "CollapsePanel24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey ExpandPanel24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "ExpandPanel24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey PatientImport32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PatientImport32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey PatientImport24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PatientImport24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey Refresh32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Refresh32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Apply24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Apply24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Edit16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Edit16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 image for tooltips
        /// </summary>
        public static ComponentResourceKey Calendar16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Calendar16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Calendar24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Calendar24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey Calendar32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Calendar32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey Tasks32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Tasks32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey TaskCancelled32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "TaskCancelled32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey TaskFailed32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "TaskFailed32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey TaskSucceeded32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "TaskSucceeded32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Tasks24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Tasks24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Up24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Up24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Down24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Down24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Folder24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Folder24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Document24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Document24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentAdd24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentAdd24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentDelete24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentDelete24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentEdit24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentEdit24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentZoom24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentZoom24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentCancel24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentCancel24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentCheck24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentCheck24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentDown24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentDown24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey DocumentSave24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DocumentSave24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 image for tooltips
        /// </summary>
        public static ComponentResourceKey Print24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Print24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 image for tooltips
        /// </summary>
        public static ComponentResourceKey DoubleArrow32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DoubleArrow32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 64x20 Logo image for tooltips
        /// </summary>
        public static ComponentResourceKey LogoOnlyImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LogoOnlyImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to 36x36 image for tooltips
        /// </summary>
        public static ComponentResourceKey Logo36ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Logo36Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to large login image for tooltips
        /// </summary>
        public static ComponentResourceKey LoginLargeImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LoginLargeImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to large hover login image for tooltips
        /// </summary>
        public static ComponentResourceKey LoginLargeHoverImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LoginLargeHoverImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to small login image for tooltips
        /// </summary>
        public static ComponentResourceKey LoginSmallImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LoginSmallImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to small hover login image for tooltips
        /// </summary>
        public static ComponentResourceKey LoginSmallHoverImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "LoginSmallHoverImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 italic image for tooltips
        /// </summary>
        public static ComponentResourceKey Italic24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Italic24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 underline image for tooltips
        /// </summary>
        public static ComponentResourceKey Underline24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Underline24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to bold image for tooltips
        /// </summary>
        public static ComponentResourceKey Bold24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Bold24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 bullets image for tooltips
        /// </summary>
        public static ComponentResourceKey Bullets24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Bullets24Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 key image for tooltips
        /// </summary>
        public static ComponentResourceKey Key32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Key32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 bold image for tooltips
        /// </summary>
        public static ComponentResourceKey Bold16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Bold16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 italic image for tooltips
        /// </summary>
        public static ComponentResourceKey Italic16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Italic16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 underline image for tooltips
        /// </summary>
        public static ComponentResourceKey Underline16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Underline16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 IncreaseFontSize image for tooltips
        /// </summary>
        public static ComponentResourceKey IncreaseFontSize16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "IncreaseFontSize16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 DecreaseFontSize image for tooltips
        /// </summary>
        public static ComponentResourceKey DecreaseFontSize16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DecreaseFontSize16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 IncreaseIndentation image for tooltips
        /// </summary>
        public static ComponentResourceKey IncreaseIndentation16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "IncreaseIndentation16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 DecreaseIndentation image for tooltips
        /// </summary>
        public static ComponentResourceKey DecreaseIndentation16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "DecreaseIndentation16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 numbering image for tooltips
        /// </summary>
        public static ComponentResourceKey Numbering16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Numbering16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 bullets image for tooltips
        /// </summary>
        public static ComponentResourceKey Bullets16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Bullets16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 subscript image for tooltips
        /// </summary>
        public static ComponentResourceKey Subscript16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Subscript16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 superscript image for tooltips
        /// </summary>
        public static ComponentResourceKey Superscript16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Superscript16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 AlignLeft image for tooltips
        /// </summary>
        public static ComponentResourceKey AlignLeft16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "AlignLeft16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 AlignCenter image for tooltips
        /// </summary>
        public static ComponentResourceKey AlignCenter16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "AlignCenter16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 16x16 AlignJustify image for tooltips
        /// </summary>
        public static ComponentResourceKey AlignJustify16ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "AlignJustify16Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 InsertTable32 image for tooltips
        /// </summary>
        public static ComponentResourceKey InsertTable32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "InsertTable32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 32x32 InsertImage32 image for tooltips
        /// </summary>
        public static ComponentResourceKey InsertImage32ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "InsertImage32Image"); }
        }

        /// <summary>
        /// Dynamic resource reference to 24x24 CopyTable24 image for tooltips
        /// </summary>
        public static ComponentResourceKey CopyTable24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "CopyTable24Image"); }
        }
        /// <summary>
        /// Dynamic resource reference to Brain image for tooltips
        /// </summary>
        public static ComponentResourceKey BrainImageKey
        {
            // This id carries no size in its name.
            get { return new ComponentResourceKey(typeof(Images), "BrainImage"); }
        }

        /// <summary>
        /// Dynamic resource reference to Pin Image image for tooltips
        /// </summary>
        public static ComponentResourceKey PinImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "PinImage"); }
        }


        /// <summary>
        /// Dynamic resource reference to Volume24Image image for tooltips
        /// </summary>
        public static ComponentResourceKey Volume24ImageKey
        {
            get { return new ComponentResourceKey(typeof(Images), "Volume24Image"); }
        }

        #endregion // public Resources
    }

    #endregion
}
