/*
 * Connects an IFC photo tool to BIM Vision and links photos to IFC objects. OnLoad sets a culture
 * that writes decimals with a dot, fills GlobalVariables with defaults, registers the model-load
 * and selection callbacks, loads localized texts and creates the ribbon controls. When a single
 * object whose name contains "Photo" and that has an image-like property value is selected, its
 * image is loaded into a shared Form2 window. The code looks for the image beside the IFC file,
 * then at the raw value, then in a remembered or user-chosen folder. Save2IfcClick writes a copy
 * of the IFC text in which each "Photo" object's cartesian point includes the offset set in the
 * viewer, and loadLastButtonClick can later load or add that copy. Windows and the static api
 * handle live in fields and GlobalVariables, so every callback works on the same instances.
 */
using BIMVision;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static ifc_photo.IfcWriter;

namespace ifc_photo
{
    /// <summary>
    /// BIM Vision drives this Plugin subclass through its overrides and through the callbacks and
    /// button handlers registered in OnLoad.
    /// </summary>
    class MyPlugin : Plugin
    {
        /// <summary>
        /// Refilled from GetAllObjectsId each time a model loads.
        /// </summary>
        OBJECT_ID allId;
        public IfcFileReader reader = new IfcFileReader();
        /// <summary>
        /// Fills the descriptor the host shows for the plugin. Help files are read from the
        /// ifc_photo_data folder beside the plugin.
        /// </summary>
        public override void GetPluginInfo(ref PluginInfo info)
        {
            string pluginPath = GetPluginPath();
            info.name = "IFC Photo";
            info.producer = "VelnoTec, s.r.o.";
            info.www = "www.velnotec.com";
            info.email = "info@velnotec.com";
            info.description = "IFC Photo 1.1.0.0";
            info.help_directory = pluginPath + "\\ifc_photo_data";
        }

        public override byte[] GetPluginKey()
        {
            // placeholder for the plugin key
            byte[] array = new byte[] { 0x00 };
            return array;
        }

        /// <summary>
        /// Runs once when the host loads the plugin. It must finish before any handler or static
        /// helper runs, because it assigns the static api and the button handles those methods use.
        /// </summary>
        public override void OnLoad(PLUGIN_ID pid, bool registered, IntPtr viewerHwnd)
        {
            //Set decimal separator as dot
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("en-US", true);
            // A dot separator with no grouping lets coordinates go into and come out of IFC text
            // as plain numbers like 12.5, which the cartesian-point regex in Save2IfcClick
            // expects.
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat.NumberGroupSeparator = "";

            // Sets the defaults for the application domain rather than only the current thread's
            // culture, so code on other threads formats numbers the same way.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = customCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = customCulture;

            // These are defaults until settings are loaded: metre units, a 3.0 by 3.0 cube, red
            // (1, 0, 0) at 0.5 transparency, and the IFC4X3 schema, which onModelLoad replaces
            // with the schema read from the opened model.
            GlobalVariables.prefix = "$";
            GlobalVariables.unit = ".METRE.";
            GlobalVariables.lengthUnit = "m";
            GlobalVariables.userDefinedCubeLength = 3.0;
            GlobalVariables.userDefinedCubeHight = 3.0;
            GlobalVariables.altitudeCorrection = 0.0;
            GlobalVariables.unitCoefficient = 1;
            GlobalVariables.relCoordX = 0;
            GlobalVariables.relCoordY = 0;
            GlobalVariables.elevation = 0.0;
            GlobalVariables.previewMaxSize = 600;
            GlobalVariables.normalizedRgbValues = new double[] { 1.0, 0.0, 0.0 };
            GlobalVariables.transparency = 0.5m;
            GlobalVariables.ifcVersion = "IFC4X3";

            // api is static, so ZoomToSelected, SetOffset and Invalidate work only after this
            // assignment.
            api = new ApiWrapper(pid);
            this.viewerHwnd = viewerHwnd;
            viewer = Control.FromHandle(viewerHwnd);

            // After this point the host calls onModelLoad whenever a model loads and
            // onSelectionChange whenever the selection changes.
            api.OnModelLoad(onModelLoad);
            api.OnSelectionChange(onSelectionChange);

            // Texts
            string lang = api.GetLanguage();
            string path = GetPluginPath();
            GlobalVariables.pluginPath = path;
            // The language file must be loaded before any GetText call below. Otherwise those
            // calls cannot return the localized strings.
            api.LoadTexts(path + "/ifc_photo_data/lang." + lang);

            SettingsManager.GetSettingsPath();

            // Localizer holds the translated strings in static members so the forms can read them
            // without access to api.
            Localizer.photographyButtonHint = api.GetText("ifc_photo.photographyButton.hint");
            Localizer.loadLastButtonHint = api.GetText("ifc_photo.loadLastButton.hint");

            api.CreateGroup(0, "IFC Photo");

            // Each Create call returns an integer handle. Later SetButton calls, and the handlers
            // in this class, identify the control by that handle.
            photographyButton = api.CreateButton(1, photographyButtonClick);
            api.SetButtonText(photographyButton, api.GetText("ifc_photo.photographyButton"), api.GetText("ifc_photo.photographyButton.hint"));
            api.SetButtonImage(photographyButton, path + "/ifc_photo_data/icon.png");
            api.SetButtonSmallImage(photographyButton, path + "/ifc_photo_data/iconSmall.png");
            api.SetButtonShortcut(photographyButton, "");

            loadLastButton = api.CreateButton(1, loadLastButtonClick);
            api.SetButtonText(loadLastButton, api.GetText("ifc_photo.loadLastButton"), api.GetText("ifc_photo.loadLastButton.hint"));
            api.SetButtonImage(loadLastButton, path + "/ifc_photo_data/icon2.png");
            api.SetButtonSmallImage(loadLastButton, path + "/ifc_photo_data/icon2Small.png");
            api.SetButtonShortcut(loadLastButton, "");

            showPictureCheckbox = api.CreateCheckbox(1, ShowPictureCheckboxClick);
            api.SetButtonText(showPictureCheckbox, api.GetText("viewPictureCheckboxText"), api.GetText("viewPictureCheckbox.hint"));
            api.SetButtonShortcut(showPictureCheckbox, "");

            photoSizeButton = api.CreateSmallButton(1, PhotoSizeButtonClick);
            api.SetButtonText(photoSizeButton, api.GetText("photoSizeButtonText"), api.GetText("photoSizeButton.hint"));
            api.SetButtonImage(photoSizeButton, path + "/ifc_photo_data/settingsIcon.png");
            api.SetButtonSmallImage(photoSizeButton, path + "/ifc_photo_data/settingsIconSmall.png");
            api.SetButtonShortcut(photoSizeButton, "");
            api.SetButtonState(photoSizeButton, true, false);

            save2IfcButton = api.CreateSmallButton(1, Save2IfcClick);
            api.SetButtonImage(save2IfcButton, path + "/ifc_photo_data/saveIcon.png");
            api.SetButtonSmallImage(save2IfcButton, path + "/ifc_photo_data/saveIconSmall.png");
            api.SetButtonText(save2IfcButton, api.GetText("save2IfcButtonText"), api.GetText("save2IfcButton.hint"));

            setOffsetButton = api.CreateSmallButton(1, setOffsetButtonClick);
            api.SetButtonImage(setOffsetButton, path + "/ifc_photo_data/moveIcon.png");
            api.SetButtonSmallImage(setOffsetButton, path + "/ifc_photo_data/moveIconSmall.png");
            api.SetButtonText(setOffsetButton, api.GetText("setOffsetButtonText"), api.GetText("setOffsetButtonText.hint"));

            // The checkbox starts pressed and isButtonDown mirrors it, so selecting a photo object
            // opens the photo window right away. ShowPictureCheckboxClick flips both together.
            api.SetButtonDown(showPictureCheckbox, true);
            isButtonDown = true;

            Localizer.directoryButtonText = api.GetText("directoryButton");
            Localizer.directoryButtonHint = api.GetText("directoryButton.hint");

            Localizer.hightLabelText = api.GetText("hightLabel");
            Localizer.sizeLabelText = api.GetText("sizeLabel");
            Localizer.colorLabelText = api.GetText("colorLabel");
            Localizer.representativeBodyLabel = api.GetText("representativeBodyLabel");
            Localizer.unitLabel = api.GetText("unitLabel");
            Localizer.relCoordLabel = api.GetText("relCoordLabel");
            Localizer.coordinateSystemLabel = api.GetText("coordinateSystemLabel");

            Localizer.unitsButtonText = api.GetText("unitsButtonText");
            Localizer.unitsButtonHint = api.GetText("unitsButton.hint");
            Localizer.relCoordButtonText = api.GetText("relCoordButtonText");
            Localizer.relCoordButtonHint = api.GetText("relCoordButton.hint");
            Localizer.saveToIfcButtonText = api.GetText("saveToIfcButtonText");
            Localizer.saveToIfcButtonHint = api.GetText("saveToIfcButton.hint");

            Localizer.selectPhotoDirectoryAlert = api.GetText("selectPhotoDirectoryAlert");

            Localizer.viewPictureCheckboxText = api.GetText("viewPictureCheckboxText");
            Localizer.viewPictureCheckboxHint = api.GetText("viewPictureCheckbox.hint");

            Localizer.photoSizeButtonText = api.GetText("photoSizeButtonText");
            Localizer.photoSizeButtonHint = api.GetText("photoSizeButton.hint");

            Localizer.form3Name = api.GetText("form3Name");
            Localizer.viewSizeLabelName = api.GetText("viewSizeLabelName");

            Localizer.photoNamePropertyName = api.GetText("photoNamePropertyName");
            Localizer.linkPropertyName = api.GetText("linkPropertyName");
            Localizer.timePropertyName = api.GetText("timePropertyName");
            Localizer.xCoordinatePropertyName = api.GetText("xCoordinatePropertyName");
            Localizer.yCoordinatePropertyName = api.GetText("yCoordinatePropertyName");
            Localizer.zCoordinatePropertyName = api.GetText("zCoordinatePropertyName");

            Localizer.ifcFileSavedMessage = api.GetText("ifcFileSavedMessage");

            Localizer.elevationShiftLabelName = api.GetText("elevationShiftLabelName");
            Localizer.sideShiftLabelName = api.GetText("sideShiftLabelName");
            Localizer.transparencyLabelText = api.GetText("transparencyLabelText");

            Localizer.setLengthUnitAlert = api.GetText("setLengthUnitAlert");
            Localizer.nonValidNumberFormat = api.GetText("nonValidNumberFormat");
            Localizer.selectObjectAlert = api.GetText("selectObjectAlert");
            Localizer.exifElevationCheckBoxText = api.GetText("exifElevationCheckBoxText");
            Localizer.saveSettingButtonText = api.GetText("saveSettingButtonText");
            Localizer.loadSettingButtonText = api.GetText("loadSettingButtonText");
            Localizer.objectHightLabelText = api.GetText("objectHightLabelText");
            Localizer.altitudeCorrectionLabelText = api.GetText("altitudeCorrectionLabelText");

            Localizer.form4Name = api.GetText("form4Name");
            Localizer.offsetButtonText = api.GetText("offsetButtonText");
            Localizer.setOffsetButtonText = api.GetText("setOffsetButtonText");
            Localizer.setOffsetButtonTextHint = api.GetText("setOffsetButtonText.hint");
            Localizer.ifcVersionLabelText = api.GetText("ifcVersionLabelText");
        }

        public override void OnCallLimit()
        {
        }

        public override void OnUnload()
        {
            // called when the plugin is unloaded from BIM Vision
        }

        public override void OnGuiColorsChange()
        {
            // called when GUI colors are changed in BIM Vision
        }

        /// <summary>
        /// Shows the image linked to the selected photo object, and closes the photo window when
        /// the selection does not qualify. If the selection is empty, selectedIds[0] throws before
        /// the inner block, and only the outer catch runs.
        /// </summary>
        private void onSelectionChange()
        {
            try
            {
                OBJECT_ID[] selectedIds = api.GetSelected();

                OBJECT_ID projectId = api.GetProject(selectedIds[0]);
                // The project file of the first selected object becomes the base folder for
                // relative image paths.
                GlobalVariables.ifcFilePath = api.GetProjectPath(projectId);

                try
                {
                    var selCount = api.GetSelectedCount();
                    
                    var objInfo = api.GetObjectInfo(selectedIds[0]);
                    var properties = api.GetProperties2(selectedIds[0], 1);
                    
                    GlobalVariables.imageName = objInfo.name;
                    api.SetButtonState(photoSizeButton, true, false);

                    // Property values are scanned in order and the first one that looks like an
                    // image file wins. The starting index of 2 is never used for loading, because
                    // loading needs containsImage, and setting it also sets the index.
                    bool containsImage = false;
                    int imagePropertyIndex = 2;
                    for (int i = 0; i < properties.Count(); i++)
                    {
                        // Lowercasing makes the extension check case-insensitive, so "IMG_01.JPG"
                        // matches ".jpg". The check is a substring test, so the extension does not
                        // have to end the value.
                        string value = properties[i].value.value_str.ToLower();
                        if (value.Contains(".jpg") || value.Contains(".jpeg") || value.Contains(".heic") 
                            || value.Contains(".avif") || value.Contains(".heif") || value.Contains(".tiff") 
                            || value.Contains(".png") || value.Contains(".gif"))
                        {
                            containsImage = true;
                            imagePropertyIndex = i;
                            break;
                        }
                    }

                    // All four conditions must hold: exactly one selected object, an image-like
                    // property, a name containing "Photo" (case-sensitive), and the view checkbox
                    // pressed. Otherwise the else branch closes the photo window.
                    if (selCount == 1 && containsImage && objInfo.name.Contains("Photo") && isButtonDown)
                    {
                        // open Form2 and edit it

                        // if Form2 is already open then dont open new one
                        bool form2IsOpen = false;
                        // Iterating a copy of OpenForms lets the loop run while forms are being
                        // opened or closed. An existing Form2 is retitled rather than duplicated.
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (form is Form2 frm)
                            {
                                form2IsOpen = true;
                                frm.Text = GlobalVariables.imageName;
                                GlobalVariables.form2 = frm;
                            }
                        }
                        if (!form2IsOpen)
                        {
                            form2 = new Form2();
                            form2.Text = GlobalVariables.imageName;
                            GlobalVariables.form2 = form2;
                        }
                        

                        
                        // The loader is bound to the form2 field, and LoadImage below fills that
                        // form.
                        ImageLoader imageLoader = new ImageLoader(form2);

                        GlobalVariables.imagePath = properties[imagePropertyIndex].value.value_str;
                        // try load with full path
                        string fullPath = Path.GetDirectoryName(GlobalVariables.ifcFilePath) + Path.DirectorySeparatorChar + GlobalVariables.imagePath;
                        // Candidates are tried in order: first relative to the IFC file's folder,
                        // then the raw value (absolute, or relative to the working directory),
                        // then the file name inside selectedPath. For example, with the IFC at
                        // C:\m\a.ifc and the value photos\p.jpg, the first try is
                        // C:\m\photos\p.jpg.
                        if (!System.IO.File.Exists(fullPath))
                        {
                            // try load with relative path
                            fullPath = properties[imagePropertyIndex].value.value_str;
                            if (!System.IO.File.Exists(fullPath))
                            {
                                // try to search in default photo directory
                                fullPath = GlobalVariables.selectedPath + Path.DirectorySeparatorChar + Path.GetFileName(GlobalVariables.imagePath);
                                if (!System.IO.File.Exists(fullPath))
                                {
                                    MessageBox.Show(Localizer.selectPhotoDirectoryAlert);
                                    // If the user cancels, fullPath keeps the last path that
                                    // failed, and LoadImage still receives it.
                                    using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                                    {
                                        if (dialog.ShowDialog() == DialogResult.OK)
                                        {
                                            GlobalVariables.selectedPath = dialog.SelectedPath;
                                            fullPath = GlobalVariables.selectedPath + Path.DirectorySeparatorChar + Path.GetFileName(GlobalVariables.imagePath);

                                            //replace link string
                                            Dictionary<string, string> photoLinkLine2NewLine = new Dictionary<string, string>();
                                            // Matches a single-value property whose value is an
                                            // IFCURIREFERENCE, and captures the step number, the
                                            // property name and the link. Extra whitespace around
                                            // the "$," part is allowed so differently written
                                            // lines still match.
                                            Regex photoLinkRegex = new Regex(@"#(?<lineNumber>\d+)=IFCPROPERTYSINGLEVALUE\('(?<propertyName>[^']*)',\$\s*,\s*IFCURIREFERENCE\('(?<link>[^']*)'\),\$\);", RegexOptions.IgnoreCase);

                                            // The selection is read again because message boxes
                                            // and the folder dialog have run since the first read.
                                            OBJECT_ID[] currentSelectedIds = api.GetSelected();
                                            while (currentSelectedIds is null || currentSelectedIds.Length == 0)
                                            {
                                                MessageBox.Show(Localizer.selectObjectAlert);
                                            }
                                            OBJECT_ID selectedId = currentSelectedIds[0];
                                            OBJECT_ID currentProjectId = api.GetProject(selectedId);

                                            string ifcPath = api.GetProjectPath(currentProjectId);
                                            // The whole IFC text of the selected object's project
                                            // is read into memory so the link lines can be found
                                            // and replaced as text.
                                            string ifcString = File.ReadAllText(ifcPath);
                                            // Every photo-link line in the model is pointed at the
                                            // newly chosen folder, keeping only each file's name.
                                            // For example, a link ending in img01.jpg becomes the
                                            // chosen folder, the platform's separator and img01.jpg.
                                            foreach (var photoLink in GetPhotoLinkLines(GetInterestLines(ifcString)))
                                            {
                                                Match photoLinkMatch = photoLinkRegex.Match(photoLink);
                                                var fileName = Path.GetFileName(photoLinkMatch.Groups["link"].Value);
                                                string newImagePhotoLink = GlobalVariables.selectedPath + Path.DirectorySeparatorChar + fileName;
                                                
                                                // The new path goes through Form1.RepairLinkString
                                                // before it is placed inside the quoted IFC string.
                                                string repairedLinkString = Form1.RepairLinkString(newImagePhotoLink);

                                                // The lambda ignores its own match and reads the
                                                // groups from photoLinkMatch. Both come from the
                                                // same line, so the values agree, and the line is
                                                // rebuilt in one fixed layout with "$," and no extra
                                                // spaces.
                                                string replacePhotoLine = photoLinkRegex.Replace(photoLink, match =>
                                                {
                                                    string lineNumber = photoLinkMatch.Groups["lineNumber"].Value;
                                                    string propertyName = photoLinkMatch.Groups["propertyName"].Value;

                                                    return "#" + lineNumber + @"=IFCPROPERTYSINGLEVALUE('" + propertyName + @"',$,IFCURIREFERENCE('" + repairedLinkString + @"'),$);";
                                                });

                                                // Keys are the original line texts, so identical
                                                // lines collapse into one entry and are replaced the
                                                // same way.
                                                photoLinkLine2NewLine[photoLink] = replacePhotoLine;
                                            }
                                            
                                            // Unlike Save2IfcClick, this writes back over the file
                                            // the model was loaded from.
                                            List<string> lines2write = ReplaceLines(ifcString, photoLinkLine2NewLine);
                                            File.WriteAllLines(ifcPath, lines2write);

                                            MessageBox.Show(Localizer.ifcFileSavedMessage + ": " + ifcPath);
                                            

                                            // Open photo windows are closed before the reload,
                                            // because they refer to objects of the model about to
                                            // be replaced. A new one shows the photo after it.
                                            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                                            {
                                                if (form is Form2)
                                                {
                                                    form.Close();
                                                    form.Dispose();
                                                    GlobalVariables.form2 = null;
                                                }
                                            }

                                            // The edited file is reloaded so the viewer shows the
                                            // new links. A new Form2 and loader are created
                                            // because the earlier ones were closed and disposed
                                            // just above.
                                            api.LoadIfc(ifcPath);
                                            form2 = new Form2();
                                            form2.Text = GlobalVariables.imageName;
                                            GlobalVariables.form2 = form2;
                                            imageLoader = new ImageLoader(form2);
                                        }
                                    }
                                }
                            }
                        }

                        
                        // Runs for every path found above, including one kept after the folder
                        // dialog was cancelled.
                        imageLoader.LoadImage(fullPath);

                        form2.Show();
                    }
                    else
                    {
                        // form2 is null until a photo has been shown once, hence the
                        // null-conditional calls.
                        form2?.Close();
                        form2?.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogMessage("An unexpected error occurred: " + e.ToString());
                }

            }
            catch (Exception e)
            {
                Logger.LogMessage("Chyba výběru: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs after each model load. Photo windows from the previous model are closed, the loaded
        /// path is recorded and logged, and the IFC schema is read from the project's properties.
        /// </summary>
        public void onModelLoad()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is Form2)
                {
                    form.Close();
                    form.Dispose();
                    GlobalVariables.form2 = null;
                }
            }
            allId = api.GetAllObjectsId();
            GlobalVariables.IfcFilePath = api.GetLoadedIfcPath();
            Logger.LogMessage("--------------------------------------------");
            Logger.LogMessage("New file opened", GlobalVariables.IfcFilePath);
            try
            {
                OBJECT_ID[] objectIds = api.GetAllObjects();
                // The project is found through the first object, so a model with no objects throws
                // here. The catch logs it and ifcVersion keeps its earlier value.
                OBJECT_ID projectId = api.GetProject(objectIds[0]);
                var properties = api.GetProperties2(projectId, 1);
                for (int i = 0; i < properties.Count(); i++)
                {
                    var property = properties[i];
                    // ifcVersion changes only when a "Schema Identifiers" property exists. If
                    // several exist, the last one wins.
                    if (property.name == "Schema Identifiers")
                    {
                        GlobalVariables.ifcVersion = property.value.value_str;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(e.ToString());
            }
            
        }

        Control viewer;
        IntPtr viewerHwnd;
        /// <summary>
        /// Mirrors the pressed state of showPictureCheckbox.
        /// </summary>
        bool isButtonDown = false;
        bool viewPicture;
        /// <summary>
        /// form, form3 and form4 are created on first use and then reused. form3 and form4 are
        /// reset to null when their windows close.
        /// </summary>
        private Form1 form;
        private Form2 form2;
        PluginStatus pluginStatus;
        /// <summary>
        /// Control handles returned by the Create calls in OnLoad.
        /// </summary>
        private int loadLastButton;
        private int photographyButton;
        private int photoSizeButton;
        private int setOffsetButton;
        private int save2IfcButton;
        private int showPictureCheckbox;
        /// <summary>
        /// Static so the static helpers below can reach the host API without an instance.
        /// </summary>
        private static ApiWrapper api;
        private Form3 form3;
        private Form4 form4;

        /// <summary>
        /// The plugin status is stored in GlobalVariables before Form1 is shown, so other code can
        /// read it there. One Form1 is kept and shown again, owned by the viewer window, whenever
        /// it is hidden.
        /// </summary>
        private void photographyButtonClick()
        {
            pluginStatus = api.GetPluginStatus("ifc_photo.dll");
            GlobalVariables.pluginStatus = pluginStatus;
            try
            {
                if (form == null)
                {
                    form = new Form1();
                    
                    form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                    form.ShowInTaskbar = false;
                }

                if (!form.Visible)
                {
                    form.Show(Control.FromHandle(viewerHwnd));
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(e.ToString());
            }
        }
        /// <summary>
        /// Opens the file last written by Save2IfcClick. If no model is loaded, it loads the file;
        /// otherwise it adds the file to the open models.
        /// </summary>
        private void loadLastButtonClick()
        {
            string lastPath = GlobalVariables.lastIfcFilePath;
            if (api.GetLoadedIfcFilesCount() == 0)
            {
                api.LoadIfc(lastPath);
                Logger.LogMessage("Loaded file: ", lastPath);
                return;
            }
            api.AddIfc(lastPath);
            Logger.LogMessage("Added file: ", lastPath);
        }
        /// <summary>
        /// Toggles the photo view. Turning it off closes every open photo window; turning it on
        /// reuses the shared Form2 unless it has been closed, or creates one.
        /// </summary>
        private void ShowPictureCheckboxClick()
        {
            try
            {
                // The flag and the pressed state of the control are flipped together, so they
                // cannot drift apart.
                isButtonDown = !isButtonDown;
                api.SetButtonDown(showPictureCheckbox, isButtonDown);
                viewPicture = isButtonDown;
                if (!isButtonDown)
                {
                    // ak je Form2 otvorene, zavri ho
                    if (form2 != null)
                    {
                        // Closes every open Form2, not only the one held in form2, and clears the
                        // shared reference.
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (form is Form2)
                            {
                                form.Close();
                                form.Dispose();
                                GlobalVariables.form2 = null;
                            }
                        }
                    }
                    
                }
                if (isButtonDown)
                {
                    // A disposed window cannot be shown again, so a fresh Form2 is created in that
                    // case.
                    if (GlobalVariables.form2 != null && !GlobalVariables.form2.IsDisposed)
                    {
                        form2 = GlobalVariables.form2;
                    }
                    else
                    {
                        form2 = new Form2();
                        GlobalVariables.form2 = form2;
                    }

                    



                    // Unlike onSelectionChange, the base folder comes from the loaded model, and
                    // the image comes from the imagePath left by the last qualifying selection.
                    GlobalVariables.ifcFilePath = api.GetLoadedIfcPath();


                    ImageLoader imageLoader = new ImageLoader(form2);

                    // try load with full path
                    string fullPath = Path.GetDirectoryName(GlobalVariables.ifcFilePath) + Path.DirectorySeparatorChar + GlobalVariables.imagePath;
                    // The search order here differs from onSelectionChange: the IFC folder, then
                    // selectedPath, then the raw value, then a folder dialog. This dialog only
                    // updates selectedPath and does not rewrite the IFC links.
                    if (!System.IO.File.Exists(fullPath))
                    {
                        // try to search in default photo directory
                        fullPath = GlobalVariables.selectedPath + Path.DirectorySeparatorChar + Path.GetFileName(GlobalVariables.imagePath);
                        if (!System.IO.File.Exists(fullPath))
                        {
                            // try load with relative path
                            fullPath = GlobalVariables.imagePath;
                            if (!System.IO.File.Exists(fullPath))
                            {
                                MessageBox.Show(Localizer.selectPhotoDirectoryAlert);
                                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                                {
                                    if (dialog.ShowDialog() == DialogResult.OK)
                                    {
                                        GlobalVariables.selectedPath = dialog.SelectedPath;
                                        fullPath = GlobalVariables.selectedPath + Path.DirectorySeparatorChar + Path.GetFileName(GlobalVariables.imagePath);
                                    }
                                }
                            }
                        }
                    }
                    imageLoader.LoadImage(fullPath);
                    if (!form2.Visible)
                    {
                        // Shown owned by the viewer window, so it stays with the host window.
                        form2.Show(Control.FromHandle(viewerHwnd));
                    }
                }
                
            }
            catch (Exception e)
            {
                Logger.LogMessage($"{e}");
            }
        }
        /// <summary>
        /// Only one Form3 exists at a time. Its FormClosed handler clears the field, so the next
        /// click builds a new window instead of using a disposed one.
        /// </summary>
        private void PhotoSizeButtonClick()
        {
            if (form3 == null)
            {
                form3 = new Form3();
                form3.FormClosed += Form3_FormClosed;
            }
            if (!form3.Visible)
            {
                form3.Show(Control.FromHandle(viewerHwnd));
            }
        }
        /// <summary>
        /// Writes a copy of the selected object's IFC file in which every "Photo" object's
        /// cartesian point includes the offset applied in the viewer. The original file is left
        /// unchanged.
        /// </summary>
        void Save2IfcClick()
        {
            //Set decimal separator as dot
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("en-US", true);
            // The same dot-decimal culture is set again before coordinates are parsed and
            // formatted, so double.Parse and string.Format below read and write "." separators.
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat.NumberGroupSeparator = "";

            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = customCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = customCulture;
            OBJECT_ID[] allObjects = api.GetAllObjects();
            var photoPointLine2NewLine = new Dictionary<string, string>();
            try
            {
                OBJECT_ID[] selectedIds = api.GetSelected();
                OBJECT_ID selectedId = default(OBJECT_ID);
                // A selected object is required, because its project decides which IFC file is
                // read.
                if (selectedIds is null || selectedIds.Length == 0)
                {
                    MessageBox.Show(Localizer.selectObjectAlert);
                    return;
                }
                else {
                    selectedId = selectedIds[0];
                }
                OBJECT_ID projectId = api.GetProject(selectedId);

                string ifcPath = api.GetProjectPath(projectId);
                string ifcString = File.ReadAllText(ifcPath);
                var interestLines = GetInterestLines(ifcString);

                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "IFC files (*.ifc)|*.ifc";
                    dialog.Title = Localizer.saveToIfcButtonText;
                    dialog.InitialDirectory = GlobalVariables.ifcFilePath;
                    dialog.DefaultExt = "ifc";
                    dialog.AddExtension = true;
                    // Pokud uživatel klikne na tlačítko "Uložit"
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Získej vybranou cestu k souboru
                        GlobalVariables.lastIfcFilePath = dialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                }

                foreach (var obj in allObjects)
                {
                    try
                    {
                        // Index 0 is taken as the global id and index 3 as the name. A shorter
                        // property list throws, and the per-object catch logs it and moves on to
                        // the next object.
                        var properties = api.GetProperties2(obj, 0);
                        string globalId = properties[0].value.value_str;
                        string objectName = properties[3].value.value_str;
                        string photoLine = "";

                        // Exact equality is used here, while selection uses Contains, so an object
                        // named "Photo 2" is not moved.
                        if (objectName == "Photo")
                        {
                            photoLine = GetProxyCartesianPointLine(interestLines, globalId);
                            var offset = api.GetOffset(obj);

                            // Each coordinate must be a plain decimal with an optional minus sign.
                            // A value written like 1E-05 does not match, and the line is kept
                            // unchanged.
                            Regex cartesianLinesRegex = new Regex(@"#(?<lineNumber>\d+)=IFCCARTESIANPOINT\(\(\s*(?<x>-?\d+\.?\d*),\s*(?<y>-?\d+\.?\d*),\s*(?<z>-?\d+\.?\d*)\s*\)\);", RegexOptions.IgnoreCase);

                            // Called before the offsets are scaled by
                            // GlobalVariables.unitCoefficient.
                            GetLengthUnitCoefficient(interestLines);

                            string photoLineNew = cartesianLinesRegex.Replace(photoLine.Trim(), match =>
                            {
                                var x = double.Parse(match.Groups["x"].Value);
                                var y = double.Parse(match.Groups["y"].Value);
                                var z = double.Parse(match.Groups["z"].Value);

                                // Viewer offsets are scaled into the file's length unit. For
                                // example, with a coefficient of 1000, a stored x of 10.5 and an
                                // offset of 0.25 gives 10.5 + 250 = 260.5.
                                x += offset.x * GlobalVariables.unitCoefficient;
                                y += offset.y * GlobalVariables.unitCoefficient;
                                z += offset.z * GlobalVariables.unitCoefficient;

                                return string.Format("#{0}=IFCCARTESIANPOINT(({1},{2},{3}));",
                                    match.Groups["lineNumber"].Value, x, y, z);
                            });

                            // The original trimmed-off line text is the key, and its rebuilt
                            // version is the value. ReplaceLines swaps the old lines for the new
                            // ones when the output is built.
                            photoPointLine2NewLine[photoLine] = photoLineNew;

                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(string.Format("An unexpected error occurred: {0}\n{1}\n{2}", ex.ToString(), ex.StackTrace, ex.InnerException));
                    }
                    
                }
                // Writes the new text to the chosen file. If an object failed, its point line
                // simply has no entry and stays as it was.
                List<string> lines2write = ReplaceLines(ifcString, photoPointLine2NewLine);
                // Zapiš řetězec do nového souboru
                File.WriteAllLines(GlobalVariables.lastIfcFilePath, lines2write);
                MessageBox.Show(Localizer.ifcFileSavedMessage + ": " + GlobalVariables.lastIfcFilePath);
            }
            catch (Exception e)
            {
                Logger.LogMessage(string.Format("{0}\n{1}\n{2}", e.ToString(), e.StackTrace, e.InnerException));
            }
        }

        /// <summary>
        /// Clearing the field makes the next PhotoSizeButtonClick create a new Form3.
        /// </summary>
        void Form3_FormClosed(object sender, FormClosedEventArgs e)
        {
            form3 = null;
        }

        /// <summary>
        /// Opens the single Form4 window in the same way as PhotoSizeButtonClick. If opening it
        /// throws, the user is asked to select an object and the error is logged.
        /// </summary>
        void setOffsetButtonClick()
        {
            try
            {
                if (form4 == null)
                {
                    form4 = new Form4();
                    form4.FormClosed += Form4_FormClosed;
                }
                if (!form4.Visible)
                {
                    form4.Show(Control.FromHandle(viewerHwnd));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Localizer.selectObjectAlert);
                Logger.LogMessage(string.Format("{0}\n{1}\n{2}", e.ToString(), e.StackTrace, e.InnerException));
            }
        }
        /// <summary>
        /// Zooms the view to the first selected object. It uses the static api, so it needs OnLoad
        /// to have run.
        /// </summary>
        public static void ZoomToSelected()
        {
            OBJECT_ID firstSelected = api.GetSelectedId();
            api.ZoomTo(firstSelected);
        }
        /// <summary>
        /// Gives every selected object the same offset vector, replacing any previous offset rather
        /// than adding to it. With an empty selection, nothing changes.
        /// </summary>
        public static void SetOffset(double offsetX, double offsetY, double offsetZ)
        {
            OBJECT_ID[] selectedIds = api.GetSelected();
            
            foreach (OBJECT_ID ids in selectedIds)
            {
                Vector3d position = default(Vector3d);
                position.x = offsetX;
                position.y = offsetY;
                position.z = offsetZ;
                api.SetOffset(ids, position);
            }
        }
        /// <summary>
        /// Asks the host to redraw the view, for example after SetOffset has moved objects.
        /// </summary>
        public static void Invalidate()
        {
            api.Invalidate();
        }

        /// <summary>
        /// Clearing the field makes the next setOffsetButtonClick create a new Form4.
        /// </summary>
        void Form4_FormClosed(object sender, FormClosedEventArgs e)
        {
            form4 = null;
        }
    }
}
