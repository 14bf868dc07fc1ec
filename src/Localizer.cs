/*
 * Holds user-facing text as static string properties: button captions and hints, label texts,
 * alerts and messages, window names, and property-name strings for time, photo name, link and the
 * X, Y and Z coordinates. Nothing here assigns them, so each one is null until it is set. Because
 * the values are shared rather than per instance, a change is seen by every reader at once.
 */
namespace ifc_photo
{
    public class Localizer
    {
        /// <summary>
        /// Most controls have a Text and Hint pair, but photographyButtonHint and
        /// loadLastButtonHint have no Text partner.
        /// </summary>
        public static string directoryButtonText { get; set; }
        public static string directoryButtonHint { get; set; }
        public static string hightLabelText { get; set; }
        public static string sizeLabelText { get; set; }
        public static string colorLabelText { get; set; }

        public static string representativeBodyLabel { get; set; }

        public static string unitLabel { get; set; }

        public static string relCoordLabel { get; set; }

        public static string coordinateSystemLabel { get; set; }

        public static string unitsButtonText { get; set; }

        public static string unitsButtonHint { get; set; }

        public static string relCoordButtonText { get; set; }

        public static string relCoordButtonHint { get; set; }

        public static string saveToIfcButtonText { get; set; }
        public static string saveToIfcButtonHint { get; set; }

        public static string photographyButtonHint { get; set; }

        public static string loadLastButtonHint { get; set; }
        public static string selectPhotoDirectoryAlert { get; set; }
        public static string viewPictureCheckboxText { get; set; }
        public static string viewPictureCheckboxHint { get; set; }
        public static string photoSizeButtonText { get; set; }
        public static string photoSizeButtonHint { get; set; }
        public static string form3Name { get; set; }
        public static string viewSizeLabelName { get; set; }
        /// <summary>
        /// These six strings are property names rather than control captions: one each for time,
        /// photo name and link, then one for each axis.
        /// </summary>
        public static string timePropertyName { get; set; }
        public static string photoNamePropertyName { get; set; }
        public static string linkPropertyName { get; set; }
        public static string xCoordinatePropertyName { get; set; }
        public static string yCoordinatePropertyName { get; set; }
        public static string zCoordinatePropertyName { get; set; }

        public static string ifcFileSavedMessage { get; set; }

        public static string elevationShiftLabelName { get; set; }

        public static string sideShiftLabelName { get; set; }

        public static string transparencyLabelText { get; set; }
        public static string setLengthUnitAlert { get; set; }
        public static string nonValidNumberFormat { get; set; }
        public static string selectObjectAlert { get; set; }
        public static string exifElevationCheckBoxText { get; set; }
        public static string saveSettingButtonText { get; set; }
        public static string loadSettingButtonText { get; set; }
        public static string objectHightLabelText { get; set; }
        public static string altitudeCorrectionLabelText { get; set; }
        public static string form4Name { get; set; }
        public static string offsetButtonText { get; set; }
        /// <summary>
        /// setOffsetButtonTextHint pairs with setOffsetButtonText, while offsetButtonText has no
        /// hint.
        /// </summary>
        public static string setOffsetButtonText { get; set; }
        public static string setOffsetButtonTextHint { get; set; }
        public static string ifcVersionLabelText { get; set; }
    }

}
