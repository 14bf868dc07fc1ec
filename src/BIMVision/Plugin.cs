using System;
using System.IO;

namespace BIMVision
{
    /// <summary>
    /// Identifies a viewer object by id alone: equality, operators and hash all use only id, so it
    /// works as a dictionary key.
    /// </summary>
    public struct OBJECT_ID : IEquatable<OBJECT_ID>
    {
        public UInt64 id;

        #region object-overrides
        public override bool Equals(object obj)
        {
            if (obj is OBJECT_ID)
            {
                var second = (OBJECT_ID)obj;

                return id == second.id;
            }
            return false;
        }

        public bool Equals(OBJECT_ID other)
        {
            return this.id == other.id;
        }

        public override int GetHashCode()
        {
            // Equal ids give equal hashes. In the default unchecked context the addition wraps on
            // overflow rather than throwing.
            var hashCode = 1877310944;
            hashCode = hashCode + id.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(OBJECT_ID lhs, OBJECT_ID rhs)
        {
            return (lhs.id == rhs.id);
        }

        public static bool operator !=(OBJECT_ID lhs, OBJECT_ID rhs)
        {
            return (lhs.id != rhs.id);
        }
        #endregion
    }

    /// <summary>
    /// Base for viewer plug-ins. Derived classes must supply info, key, load handling and the
    /// call-limit callback. Other callbacks default to doing nothing or refusing the drop.
    /// </summary>
    public abstract class Plugin
    {
        public string GetPluginPath()
        {
            // typeof(Plugin) resolves to the assembly holding this base class, which is the
            // plug-in's own folder only when both are built together.
            return Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
        }

        /// <summary>
        /// Get API version used by plugin.
        /// Default implementation - always return last (own) API version
        /// </summary>
        /// <param name="viewer">Version of API used by viewer</param>
        /// <param name="plugin">Version of API used by plugin</param>
        public virtual void GetApiVersion(ApiVersion viewer, ref ApiVersion plugin)
        {
            // Reports 5.48 whatever the viewer passes in. Overriding is the way to report another
            // version.
            plugin.major = 5;
            plugin.minor = 48;
        }

        /// <summary>
        /// Retrieve details about the plugin
        /// </summary>
        /// <param name="info">Information to be passed to viewer</param>
        public abstract void GetPluginInfo(ref PluginInfo info);

        /// <summary>
        /// Provide license key for plugin
        /// </summary>
        /// <returns>License key created by BIMVision API kit</returns>
        public abstract byte[] GetPluginKey();

        /// <summary>
        /// Initialize the plugin
        /// </summary>
        /// <param name="pid">Plugin identifier</param>
        public abstract void OnLoad(PLUGIN_ID pid, bool registered, IntPtr viewerHwnd);

        /// <summary>
        /// Called when evaluation license exceeded
        /// </summary>
        public abstract void OnCallLimit();

        /// <summary>
        /// Called when viewer unloads plugins
        /// </summary>
        public virtual void OnUnload() { }

        /// <summary>
        /// Called when viewer sends new gui colors (Night Mode changed)
        /// </summary>
        public virtual void OnGuiColorsChange() { }

        public enum OnErrorEnum
        {
            /// <summary>
            /// Values are implicit 0, 1 and 2, so reordering members changes the numbers.
            /// </summary>
            DEFAULT_HANDLER = 0,
            DO_NOTHING,
            CLOSE_APP,
        };

        /// <summary>
        /// Allow plugin intercepts error handling
        /// </summary>
        /// <returns>Expected viewer behavior</returns>
        public virtual OnErrorEnum OnError() { return OnErrorEnum.DEFAULT_HANDLER; }

        private enum UNDO_REDO_type
        {
            PLG_UNDO = 0,
            PLG_REDO,
            PLG_REMOVE
        };

        /// <summary>
        /// Emits operations (not yet implemented in API clients)
        /// </summary>
        /// <param name="action_id">Operation identifier to pass to API</param>
        /// <param name="undo_redo_reset"></param>
        public virtual void OnUndoRedoAction(uint action_id, int undo_redo_reset) { }

        /// <summary>
        /// Signal to viewer something is dropped
        /// </summary>
        /// <param name="text">Dropped text of file address etc.</param>
        /// <param name="x">Mouse position.x</param>
        /// <param name="y">Mouse position.y</param>
        /// <returns>Required drop effect expected by plugin</returns>
        public virtual DropEffect OnDragEnter(string text, int x, int y) { return DropEffect.None; }

        /// <summary>
        /// While <see cref="Plugin.OnDragEnter"/> does not return <see cref="DropEffect.None"/>
        /// this method is continually called to determine mouse position and required drop icon.
        /// If the method is not overridden, plugin would get drop event.
        /// </summary>
        /// <param name="x">Screen position.x</param>
        /// <param name="y">Screen position.y</param>
        /// <param name="effect">The drop effect initially returned by 
        /// <see cref="Plugin.OnDragEnter(string, int, int)"/>
        ///</param>
        /// <returns>Required drop effect expected by plugin</returns>
        public virtual DropEffect OnDragOver(int x, int y, DropEffect effect) { return DropEffect.None; }


        /// <summary>
        /// Called when object is dropped into viewer window
        /// </summary>
        /// <param name="text">Text dropped to viewer window</param>
        /// <param name="x">Screen position.x</param>
        /// <param name="y">Screen position.y</param>
        /// <param name="effect">Drop effect</param>
        /// <returns>Required drop effect expected by plugin</returns>
        public virtual DropEffect OnDrop(string text, int x, int y, DropEffect effect) { return DropEffect.None; }
    };
}
