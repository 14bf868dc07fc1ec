// Stand-in for the BIM Vision viewer window: a ribbon for the plug-in's controls, an Open button
// and a list of the loaded models' objects in place of the 3D view. BIM Vision itself is not
// rebuilt; no renderer stands behind ZoomTo or Invalidate.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BIMVision
{
    /// <summary>
    /// A window that lists every loaded object with its offset instead of drawing a 3D view, and
    /// hosts the plug-in's ribbon controls. It keeps models, selection and offsets in public
    /// collections that ApiWrapper reads and writes, and raises ModelLoaded and SelectionChanged.
    /// LoadIfc drops all earlier models, offsets and selection, while AddIfc appends to them.
    /// Object ids keep counting up across loads.
    /// </summary>
    public class Viewer : Form
    {
        public event Action ModelLoaded;
        public event Action SelectionChanged;

        public readonly List<Control> RibbonControls = new List<Control>();
        public readonly List<IfcModel> Models = new List<IfcModel>();
        public readonly Dictionary<OBJECT_ID, Vector3d> Offsets = new Dictionary<OBJECT_ID, Vector3d>();
        public readonly List<OBJECT_ID> Selected = new List<OBJECT_ID>();
        public readonly ToolTip Hints = new ToolTip();
        public readonly Label Status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        public readonly ListView ObjectList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = true, HideSelection = false };

        private readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 90 };
        private ulong nextId = 1;
        private bool showingObjects;

        /// <summary>
        /// On Linux both Magick.NET's native library and libgdiplus (through the system's) bring
        /// a GLib, and Mono loads native libraries into the global scope, where the two collide.
        /// So GDI+ is loaded first, then Magick.NET's library bound to its own symbols.
        /// </summary>
        static Viewer()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                new Bitmap(1, 1).Dispose();
                string architecture = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
                dlopen(Path.Combine(Path.GetDirectoryName(typeof(Viewer).Assembly.Location), "libMagick.Native-Q8-" + architecture + ".dll.so"), 0x1 | 0x8);
            }
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        public Viewer()
        {
            Text = "BIM Vision (stand-in)";
            Size = new Size(900, 600);
            foreach (string column in new[] { "Name", "Entity", "GlobalId", "Offset" })
            {
                ObjectList.Columns.Add(column, 200);
            }
            ObjectList.SelectedIndexChanged += (sender, e) => SelectFromList();
            var open = new Button { Text = "Open", Size = new Size(70, 80) };
            open.Click += (sender, e) => OpenModel();
            ribbon.Controls.Add(open);
            Controls.Add(ObjectList);
            Controls.Add(ribbon);
            Controls.Add(Status);
        }

        /// <summary>
        /// Finds the Plugin subclass in the assembly and starts it as the viewer does. The key it
        /// returns is not checked: the stand-in registers no plug-in.
        /// </summary>
        public Plugin StartPlugin(Assembly assembly)
        {
            Type type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract);
            var plugin = (Plugin)Activator.CreateInstance(type);
            var pluginVersion = new ApiVersion();
            plugin.GetApiVersion(new ApiVersion { major = 5, minor = 48 }, ref pluginVersion);
            var info = new PluginInfo();
            plugin.GetPluginInfo(ref info);
            Text = "BIM Vision (stand-in) - " + info.name + ": " + info.description;
            plugin.GetPluginKey();
            plugin.OnLoad(new PLUGIN_ID { viewer = this }, false, Handle);
            FormClosed += (sender, e) => plugin.OnUnload();
            return plugin;
        }

        public void AddGroup(string name)
        {
            ribbon.Controls.Add(new Label { Text = name, AutoSize = true });
        }

        public int AddButton(Action onClick, bool small, bool checkBox)
        {
            ButtonBase control = checkBox ? (ButtonBase)new CheckBox { Appearance = Appearance.Button, AutoCheck = false } : new Button();
            control.Size = small ? new Size(110, 40) : new Size(110, 80);
            control.TextImageRelation = TextImageRelation.ImageAboveText;
            control.Tag = small;
            control.Click += (sender, e) => onClick();
            ribbon.Controls.Add(control);
            RibbonControls.Add(control);
            return RibbonControls.Count - 1;
        }

        /// <summary>
        /// A small control shows its small image, a large one its large image.
        /// </summary>
        public void SetImage(int button, string imagePath, bool small)
        {
            var control = (ButtonBase)RibbonControls[button];
            if ((bool)control.Tag == small)
            {
                control.Image = Image.FromFile(imagePath);
            }
        }

        public void LoadIfc(string path)
        {
            Models.Clear();
            Offsets.Clear();
            Selected.Clear();
            AddIfc(path);
        }

        public void AddIfc(string path)
        {
            try
            {
                Models.Add(new IfcModel(path, ref nextId));
            }
            catch (Exception e)
            {
                Status.Text = "Cannot open " + path + ": " + e.Message;
                return;
            }
            ShowObjects();
            ModelLoaded?.Invoke();
        }

        public IfcObject Find(OBJECT_ID id)
        {
            return Models.SelectMany(model => model.Objects).First(obj => obj.Id == id);
        }

        public void ShowObjects()
        {
            showingObjects = true;
            ObjectList.BeginUpdate();
            ObjectList.Items.Clear();
            foreach (IfcObject obj in Models.SelectMany(model => model.Objects))
            {
                Offsets.TryGetValue(obj.Id, out Vector3d offset);
                var item = new ListViewItem(new[] { obj.Name, obj.Entity, obj.GlobalId, string.Format("{0} {1} {2}", offset.x, offset.y, offset.z) }) { Tag = obj.Id };
                ObjectList.Items.Add(item);
                item.Selected = Selected.Contains(obj.Id);
            }
            ObjectList.EndUpdate();
            showingObjects = false;
        }

        private void SelectFromList()
        {
            if (showingObjects)
            {
                return;
            }
            Selected.Clear();
            Selected.AddRange(ObjectList.SelectedItems.Cast<ListViewItem>().Select(item => (OBJECT_ID)item.Tag));
            SelectionChanged?.Invoke();
        }

        private void OpenModel()
        {
            using (var dialog = new OpenFileDialog { Filter = "IFC files (*.ifc)|*.ifc" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadIfc(dialog.FileName);
                }
            }
        }
    }
}
