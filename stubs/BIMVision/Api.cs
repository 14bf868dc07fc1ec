// Stand-in for BIM Vision's plug-in API, written from this plug-in's calls alone. BIM Vision itself
// is not rebuilt: these types and ApiWrapper serve the plug-in from the stand-in Viewer window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BIMVision
{
    public struct ApiVersion
    {
        public int major;
        public int minor;
    }

    public struct PluginInfo
    {
        public string name;
        public string producer;
        public string www;
        public string email;
        public string description;
        public string help_directory;
    }

    /// <summary>
    /// Handed to the plug-in in OnLoad; in the stand-in it names the viewer window that serves it.
    /// </summary>
    public struct PLUGIN_ID
    {
        public Viewer viewer;
    }

    public enum DropEffect
    {
        None
    }

    /// <summary>
    /// The stand-in holds no licence keys, so every plug-in runs as a demo.
    /// </summary>
    public enum PluginStatus
    {
        Demo
    }

    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;
    }

    public struct ObjectInfo
    {
        public string name;
    }

    public struct PropertyValue
    {
        public string value_str;
    }

    public struct Property
    {
        public string name;
        public PropertyValue value;
    }

    public class ApiWrapper
    {
        private readonly Viewer viewer;
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public ApiWrapper(PLUGIN_ID pid)
        {
            viewer = pid.viewer;
        }

        public void OnModelLoad(Action callback)
        {
            viewer.ModelLoaded += callback;
        }

        public void OnSelectionChange(Action callback)
        {
            viewer.SelectionChanged += callback;
        }

        public string GetLanguage()
        {
            return "en";
        }

        /// <summary>
        /// Reads "key=value" lines; a later line with the same key replaces the earlier text.
        /// </summary>
        public void LoadTexts(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public string GetText(string key)
        {
            return texts.TryGetValue(key, out string text) ? text : "";
        }

        public PluginStatus GetPluginStatus(string pluginFile)
        {
            return PluginStatus.Demo;
        }

        public void CreateGroup(int tab, string name)
        {
            viewer.AddGroup(name);
        }

        public int CreateButton(int group, Action onClick)
        {
            return viewer.AddButton(onClick, false, false);
        }

        public int CreateSmallButton(int group, Action onClick)
        {
            return viewer.AddButton(onClick, true, false);
        }

        public int CreateCheckbox(int group, Action onClick)
        {
            return viewer.AddButton(onClick, true, true);
        }

        public void SetButtonText(int button, string caption, string hint)
        {
            viewer.RibbonControls[button].Text = caption;
            viewer.Hints.SetToolTip(viewer.RibbonControls[button], hint);
        }

        public void SetButtonImage(int button, string imagePath)
        {
            viewer.SetImage(button, imagePath, false);
        }

        public void SetButtonSmallImage(int button, string imagePath)
        {
            viewer.SetImage(button, imagePath, true);
        }

        public void SetButtonState(int button, bool enabled, bool down)
        {
            viewer.RibbonControls[button].Enabled = enabled;
            SetButtonDown(button, down);
        }

        public void SetButtonDown(int button, bool down)
        {
            if (viewer.RibbonControls[button] is System.Windows.Forms.CheckBox checkBox)
            {
                checkBox.Checked = down;
            }
        }

        /// <summary>
        /// The stand-in has no keyboard shortcuts; the plug-in only ever passes an empty one.
        /// </summary>
        public void SetButtonShortcut(int button, string shortcut)
        {
        }

        public void LoadIfc(string path)
        {
            viewer.LoadIfc(path);
        }

        public void AddIfc(string path)
        {
            viewer.AddIfc(path);
        }

        public int GetLoadedIfcFilesCount()
        {
            return viewer.Models.Count;
        }

        public string GetLoadedIfcPath()
        {
            return viewer.Models.Count > 0 ? viewer.Models[0].Path : "";
        }

        public OBJECT_ID[] GetAllObjects()
        {
            return viewer.Models.SelectMany(model => model.Objects).Select(obj => obj.Id).ToArray();
        }

        /// <summary>
        /// The id that stands for every object at once; objects themselves are numbered from 1.
        /// </summary>
        public OBJECT_ID GetAllObjectsId()
        {
            return new OBJECT_ID { id = 0 };
        }

        public OBJECT_ID[] GetSelected()
        {
            return viewer.Selected.ToArray();
        }

        public int GetSelectedCount()
        {
            return viewer.Selected.Count;
        }

        public OBJECT_ID GetSelectedId()
        {
            return viewer.Selected.FirstOrDefault();
        }

        public OBJECT_ID GetProject(OBJECT_ID obj)
        {
            return viewer.Find(obj).Model.Project.Id;
        }

        public string GetProjectPath(OBJECT_ID project)
        {
            return viewer.Find(project).Model.Path;
        }

        public ObjectInfo GetObjectInfo(OBJECT_ID obj)
        {
            return new ObjectInfo { name = viewer.Find(obj).Name };
        }

        /// <summary>
        /// Set 0 holds the object's identity (GlobalId, entity, line, Name); set 1 the single
        /// values of its property sets, and for a project its schema.
        /// </summary>
        public Property[] GetProperties2(OBJECT_ID obj, int set)
        {
            IfcObject found = viewer.Find(obj);
            List<KeyValuePair<string, string>> values = set == 0 ? found.Identity() : found.Model.PropertiesOf(found);
            return values.Select(pair => new Property { name = pair.Key, value = new PropertyValue { value_str = pair.Value } }).ToArray();
        }

        public Vector3d GetOffset(OBJECT_ID obj)
        {
            return viewer.Offsets.TryGetValue(obj, out Vector3d offset) ? offset : default(Vector3d);
        }

        public void SetOffset(OBJECT_ID obj, Vector3d offset)
        {
            viewer.Offsets[obj] = offset;
        }

        public void ZoomTo(OBJECT_ID obj)
        {
            viewer.Status.Text = "Zoomed to " + viewer.Find(obj).Name;
        }

        public void Invalidate()
        {
            viewer.ShowObjects();
        }
    }
}
