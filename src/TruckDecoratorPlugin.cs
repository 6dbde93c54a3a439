/*
 * Saves and restores where purchased equipment sits inside the truck room of a Unity game loaded
 * through BepInEx. Update scans every 2.5 seconds for a RoomVolume flagged as the truck and caches
 * it for the GUI. When a new truck instance appears, Update arms an automatic restore, which
 * QueueRestore starts as a coroutine if a layout file exists and the local game has authority.
 * Saving runs only from the on-screen button or F6: it reads the ItemManager purchase registry by
 * reflection, keeps non-valuable items inside the truck, stores them in truck-local coordinates as
 * hand-built JSON, and swaps the file in through a temporary copy and a .bak. The restore
 * coroutine parses that JSON with regular expressions, pairs snapshots with live items by asset
 * name and then instance name, and keeps placements in a shared dictionary so later retries only
 * fill the gaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TruckDecoratorMod
{
    /// <summary>
    /// BepInEx reads this attribute to register the plugin under the three constants below.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class TruckDecoratorPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so UnpatchSelf in OnDestroy removes only the patches made
        /// under this id.
        /// </summary>
        public const string PluginGuid = "torbera.truckdecorator";
        /// <summary>
        /// Doubles as the config subfolder name in the save path and as the title of the GUI box.
        /// </summary>
        public const string PluginName = "TruckDecorator";
        public const string PluginVersion = "0.3.8";
        /// <summary>
        /// Set in Awake; OnDestroy clears it only while it still points at this component.
        /// </summary>
        internal static TruckDecoratorPlugin Instance;
        /// <summary>
        /// Main layout file; the .tmp, .bak and .recovered siblings are all built by appending to
        /// this path.
        /// </summary>
        private string _savePath;
        /// <summary>
        /// Holds the JSON text of the most recent successful manual save.
        /// </summary>
        private string _lastJson;
        /// <summary>
        /// Text shown in the panel; only the save path and its failures change it.
        /// </summary>
        private string _uiStatus = "Arrange purchased items, then save your layout.";
        /// <summary>
        /// Unscaled time before which Update does nothing; it starts at 0, so the first frame scans
        /// at once.
        /// </summary>
        private float _nextTruckScan;
        private float _truckReadySince = -1f;
        /// <summary>
        /// True from just before the restore coroutine starts until its finally block; it blocks a
        /// second coroutine and makes manual saves return without doing anything.
        /// </summary>
        private bool _restoreQueued;
        /// <summary>
        /// Reset when a new truck is detected, set after a successful restore or a manual save, and
        /// set back to false when a restore run fails so Update can queue another.
        /// </summary>
        private bool _restoreAttemptedThisSession;
        /// <summary>
        /// Set only by the coroutine once every snapshot has a placement; reset with each new
        /// truck.
        /// </summary>
        private bool _restoreSucceededThisSession;
        /// <summary>
        /// Read from disk once in Awake and set after each save; Update will not auto-queue a
        /// restore while this is false.
        /// </summary>
        private bool _savedLayoutExists;
        /// <summary>
        /// Cleared whenever a scan finds no truck, so a truck that returns counts as new even when
        /// its instance id is unchanged.
        /// </summary>
        private bool _truckWasPresent;
        /// <summary>
        /// Unity instance id of the last truck seen; a different id means a different truck object
        /// and re-arms the restore.
        /// </summary>
        private int _lastTruckRoomInstanceId;
        /// <summary>
        /// Refreshed on every scan, including to null, so OnGUI can decide whether to draw without
        /// searching the scene on each GUI event.
        /// </summary>
        private RoomVolume _cachedTruckRoom;
        /// <summary>
        /// Earliest unscaled time for the next automatic restore: 2 seconds after a new truck
        /// appears, 15 seconds after a failed run.
        /// </summary>
        private float _nextRestoreRetryTime;
        // Remember successful per-item placements so a partial restore can finish later.
        private readonly Dictionary<int, int> _restoredSnapshotToCandidate = new Dictionary<int, int>();
        /// <summary>
        /// Created in Awake, where PatchAll applies the Harmony patch classes found in this
        /// plugin's assembly.
        /// </summary>
        private Harmony _harmony;
        private ManualLogSource _log;

        /// <summary>
        /// Unity calls this once when the plugin component is created, before any Update or OnGUI
        /// call.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _log = Logger;
            // Resolves to the BepInEx config folder, then a TruckDecorator subfolder, then
            // purchased-items.json.
            _savePath = Path.Combine(Paths.ConfigPath, PluginName, "purchased-items.json");
            // Makes sure the folder exists so the FileStream in the save path can create its .tmp
            // file; it does nothing if the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(_savePath));
            // Checked only here and after a save; a file deleted while the game is running is
            // caught later by QueueRestore's own File.Exists test.
            _savedLayoutExists = File.Exists(_savePath);
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            _log.LogInfo(PluginName + " " + PluginVersion + " loaded (cached GUI truck lookup + reduced-frequency scanning + manual save + partial per-item restore retry).");
            _log.LogInfo("Purchased equipment snapshots: " + _savePath);
            // Writes to the log which of the reflected member names used below actually exist on
            // the game types.
            LogGameApiDiagnostics();
        }

        private void OnDestroy()
        {
            // Removes the patches first, then drops the static reference, so nothing keeps using a
            // destroyed plugin.
            if (_harmony != null) _harmony.UnpatchSelf();
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Each call logs the fields, properties and methods of one type whose names contain any of
        /// the given filter strings.
        /// </summary>
        private void LogGameApiDiagnostics()
        {
            LogTypeMembers(typeof(ItemManager), "ItemManager", "GetPurchasedItems", "Spawn");
            LogTypeMembers(typeof(StatsManager), "StatsManager", "Purchase", "Purchased", "Item");
            LogTypeMembers(typeof(ItemAttributes), "ItemAttributes",
                "itemAssetName", "instanceName", "item", "purchase", "shop", "spawn",
                "asset", "valuable", "value");
            // ItemAttributes is probed twice: once filtered like the other types, then in full,
            // because most reflective name lookups in this class target it.
            LogAllItemAttributeMembers();
            LogTypeMembers(typeof(RoomVolumeCheck), "RoomVolumeCheck", "CurrentRooms", "Room");
            LogTypeMembers(typeof(RoomVolume), "RoomVolume", "Truck");
            LogTypeMembers(typeof(PunManager), "PunManager", "SpawnItem");
        }

        /// <summary>
        /// Lists every member declared directly on ItemAttributes with no name filter, in the same
        /// FIELD, PROPERTY and METHOD format as LogTypeMembers.
        /// </summary>
        private void LogAllItemAttributeMembers()
        {
            var type = typeof(ItemAttributes);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                _log.LogInfo("[ItemAttributes detail] FIELD " + field.FieldType.FullName + " " + field.Name);
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                _log.LogInfo("[ItemAttributes detail] PROPERTY " + property.PropertyType.FullName + " " + property.Name);
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skips compiler-named methods such as property getters and setters, which already
                // appear in the PROPERTY lines.
                if (method.IsSpecialName) continue;
                // Formats the parameters as "type name" pairs joined by commas, for example
                // "System.Int32 count, System.String label".
                var parameters = string.Join(", ", method.GetParameters().Select(parameter => parameter.ParameterType.FullName + " " + parameter.Name));
                _log.LogInfo("[ItemAttributes detail] METHOD " + method.ReturnType.FullName + " " + method.Name + "(" + parameters + ")");
            }
        }
        /// <summary>
        /// Matching is a case-insensitive substring test, so the filter "Room" matches both
        /// CurrentRooms and roomVolume; DeclaredOnly leaves out inherited members.
        /// </summary>
        private void LogTypeMembers(Type type, string label, params string[] filters)
        {
            _log.LogInfo("[API probe] " + label + " => " + type.FullName);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            foreach (var field in type.GetFields(flags))
            {
                // Any() stops at the first matching filter, so a member that several filters match
                // is still logged once.
                if (!filters.Any(filter => field.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                _log.LogInfo("[API probe] FIELD " + label + "." + field.FieldType.FullName + " " + field.Name);
            }
            foreach (var property in type.GetProperties(flags))
            {
                if (!filters.Any(filter => property.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                _log.LogInfo("[API probe] PROPERTY " + label + "." + property.PropertyType.FullName + " " + property.Name);
            }
            foreach (var method in type.GetMethods(flags))
            {
                if (!filters.Any(filter => method.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                var parameters = string.Join(", ", method.GetParameters().Select(parameter => parameter.ParameterType.FullName + " " + parameter.Name));
                _log.LogInfo("[API probe] METHOD " + label + "." + method.ReturnType.FullName + " " + method.Name + "(" + parameters + ")");
            }
        }

        /// <summary>
        /// Does the truck scan on a throttle, not every frame, because FindTruckRoom searches every
        /// RoomVolume in the scene.
        /// </summary>
        private void Update()
        {
            if (Time.unscaledTime < _nextTruckScan) return;
            // Uses unscaled time, so scanning and retries keep running when Time.timeScale is 0.
            _nextTruckScan = Time.unscaledTime + 2.5f;
            var truck = FindTruckRoom();
            _cachedTruckRoom = truck;
            // With no truck, the cache is already null, which hides the panel; restore state is
            // kept until a truck appears again.
            if (truck == null)
            {
                _truckWasPresent = false;
                return;
            }
            var truckId = truck.GetInstanceID();
            // First sighting, or a different truck object: every placement recorded for an earlier
            // truck refers to objects that may no longer matter, so the session state and the
            // dictionary are reset.
            if (!_truckWasPresent || truckId != _lastTruckRoomInstanceId)
            {
                _truckWasPresent = true;
                _lastTruckRoomInstanceId = truckId;
                _restoreAttemptedThisSession = false;
                _restoreSucceededThisSession = false;
                _restoredSnapshotToCandidate.Clear();
                // Delays the first automatic restore by 2 seconds so the truck's items have time
                // to spawn and register.
                _nextRestoreRetryTime = Time.unscaledTime + 2f;
                _log.LogInfo("Truck room detected (instance " + truckId + "); restore is armed for this truck.");
            }

            // A cheap pre-check; QueueRestore repeats the state checks and adds file existence and
            // authority.
            if (_savedLayoutExists && !_restoreAttemptedThisSession && !_restoreSucceededThisSession && !_restoreQueued
                && Time.unscaledTime >= _nextRestoreRetryTime && StatsManager.instance != null)
                QueueRestore();
        }

        /// <summary>
        /// Starts the restore coroutine only when no run is active or finished this session, the
        /// save file exists, the local game is master client or single player, and both
        /// StatsManager and a truck are present.
        /// </summary>
        internal void QueueRestore()
        {
            if (_restoreQueued || _restoreAttemptedThisSession || !File.Exists(_savePath) || !IsAuthority()) return;
            if (StatsManager.instance == null || FindTruckRoom() == null) return;
            // Must be set before StartCoroutine: the coroutine runs synchronously up to its first
            // yield, so an early yield break runs its finally, which clears this flag inside this
            // very call.
            _restoreQueued = true;
            StartCoroutine(RestoreSavedLayout());
        }

        /// <summary>
        /// Tries each name in order, first as a string property and then as a string field, and
        /// returns the first one that exists. A member that exists but holds null returns ""
        /// without trying later names, so name order matters.
        /// </summary>
        private static string ReadStringMember(object target, params string[] names)
        {
            if (target == null) return string.Empty;
            Type type = target.GetType();
            foreach (string name in names)
            {
                try
                {
                    PropertyInfo property = type.GetProperty(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null && property.PropertyType == typeof(string))
                        return property.GetValue(target, null) as string ?? string.Empty;

                    FieldInfo field = type.GetField(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null && field.FieldType == typeof(string))
                        return field.GetValue(target) as string ?? string.Empty;
                }
                catch { }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup order as ReadStringMember, restricted to bool members; false covers a null
        /// target, no match and a swallowed error alike.
        /// </summary>
        private static bool ReadBoolMember(object target, params string[] names)
        {
            if (target == null) return false;
            Type type = target.GetType();
            foreach (string name in names)
            {
                try
                {
                    PropertyInfo property = type.GetProperty(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null && property.PropertyType == typeof(bool))
                        return (bool)property.GetValue(target, null);

                    FieldInfo field = type.GetField(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null && field.FieldType == typeof(bool))
                        return (bool)field.GetValue(target);
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Accepts a member of any type. Indexed properties are skipped, and a field of that name
        /// is tried instead. A member holding null ends the search and returns null.
        /// </summary>
        private static object ReadObjectMember(object target, params string[] names)
        {
            if (target == null) return null;
            Type type = target.GetType();
            foreach (string name in names)
            {
                try
                {
                    PropertyInfo property = type.GetProperty(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null && property.GetIndexParameters().Length == 0)
                        return property.GetValue(target, null);

                    FieldInfo field = type.GetField(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null) return field.GetValue(target);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Reads ItemManager.spawnedItems by reflection and returns each distinct ItemAttributes in
        /// it; on any failure it logs a warning and returns whatever was collected, possibly an
        /// empty list.
        /// </summary>
        private List<ItemAttributes> GetPurchasedItemAttributes()
        {
            var candidates = new List<ItemAttributes>();
            var seen = new HashSet<ItemAttributes>();
            try
            {
                FieldInfo spawnedItemsField = typeof(ItemManager).GetField("spawnedItems",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (spawnedItemsField == null)
                {
                    _log.LogWarning("Purchase registry unavailable: ItemManager.spawnedItems field was not found.");
                    return candidates;
                }

                var managers = new List<object>();
                // A static field is read with a null target, so null is the one "manager" in the
                // list.
                if (spawnedItemsField.IsStatic)
                {
                    managers.Add(null);
                }
                else
                {
                    // Prefers the static singleton field; the type-check pattern adds it only when
                    // its value is not null.
                    FieldInfo instanceField = typeof(ItemManager).GetField("instance",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (instanceField != null && instanceField.GetValue(null) is object managerInstance)
                        managers.Add(managerInstance);
                    if (managers.Count == 0)
                    {
                        // As a fallback, takes every ItemManager Unity knows of, which includes
                        // inactive objects, so several managers can be scanned.
                        foreach (var manager in Resources.FindObjectsOfTypeAll(typeof(ItemManager)))
                        {
                            if (manager != null) managers.Add(manager);
                        }
                    }
                }

                foreach (var manager in managers)
                {
                    // Skips a manager whose field is null or not enumerable.
                    if (!(spawnedItemsField.GetValue(manager) is IEnumerable spawnedItems)) continue;
                    foreach (var entry in spawnedItems)
                    {
                        // The second test uses Unity's overloaded equality, so destroyed
                        // components are dropped even though their references are not null.
                        if (!(entry is ItemAttributes attributes) || attributes == null) continue;
                        // The HashSet keeps an item listed by two managers from being returned
                        // twice.
                        if (seen.Add(attributes)) candidates.Add(attributes);
                    }
                }
                _log.LogInfo("Purchase registry scan: managers=" + managers.Count + ", spawnedItems=" + candidates.Count + ".");
            }
            catch (Exception exception)
            {
                _log.LogWarning("Could not read ItemManager.spawnedItems purchase registry: "
                    + exception.GetType().Name + ": " + exception.Message);
            }
            return candidates;
        }

        /// <summary>
        /// Prefers the GameObject of the item's physGrabObject member and falls back to the
        /// ItemAttributes' own GameObject; reading, moving and the room test all use this object.
        /// </summary>
        private static GameObject GetPhysicalGameObject(ItemAttributes attributes)
        {
            if (attributes == null) return null;
            if (ReadObjectMember(attributes, "physGrabObject") is PhysGrabObject grabObject
                && grabObject != null)
                return grabObject.gameObject;
            return attributes.gameObject;
        }

        /// <summary>
        /// Searches in order: string members on the attributes, the same names plus "name" on
        /// attributes.item, and finally the Unity name of item. An empty result makes both save and
        /// restore skip the item.
        /// </summary>
        private static string GetItemAssetName(ItemAttributes attributes)
        {
            if (attributes == null) return string.Empty;
            string itemAsset = ReadStringMember(attributes, "itemAssetName", "assetName", "itemName");
            if (!string.IsNullOrEmpty(itemAsset)) return itemAsset;
            object nestedItem = attributes.item;
            itemAsset = ReadStringMember(nestedItem, "itemAssetName", "assetName", "itemName", "name");
            if (!string.IsNullOrEmpty(itemAsset)) return itemAsset;
            return nestedItem is UnityEngine.Object unityObject && unityObject != null ? unityObject.name : string.Empty;
        }

        /// <summary>
        /// Reads the name from the attributes first and then from its GameObject; an empty result
        /// makes restore match on asset name and position alone.
        /// </summary>
        private static string GetInstanceName(ItemAttributes attributes)
        {
            if (attributes == null) return string.Empty;
            string instanceName = ReadStringMember(attributes, "instanceName", "uniqueName", "objectName");
            if (!string.IsNullOrEmpty(instanceName)) return instanceName;
            return ReadStringMember(attributes.gameObject, "instanceName", "uniqueName");
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes and control
        /// characters are not doubled again; for example, a"b becomes a\"b. Only these five
        /// characters are escaped.
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// "R" gives a string that parses back to the same float, and the invariant culture always
        /// writes '.' as the decimal separator, so a save made under a comma-decimal locale still
        /// parses.
        /// </summary>
        private static string Number(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the JSON by string concatenation, with keys in the fixed order that
        /// DeserializeDocument's regular expressions look for. pretty only adds a newline around
        /// the array and two spaces before each item; a null items list gives an empty array.
        /// </summary>
        private static string SerializeDocument(PurchasedItemsDocument document, bool pretty)
        {
            string nl = pretty ? "\n" : string.Empty;
            string indent = pretty ? "  " : string.Empty;
            var entries = new List<string>();
            foreach (var item in document.items ?? new List<PurchasedItemSnapshot>())
            {
                string json = "{"
                    + "\"itemAsset\":\"" + EscapeJson(item.itemAsset) + "\"," 
                    + "\"instanceName\":\"" + EscapeJson(item.instanceName) + "\"," 
                    + "\"localPosition\":{\"x\":" + Number(item.localPosition.x)
                    + ",\"y\":" + Number(item.localPosition.y)
                    + ",\"z\":" + Number(item.localPosition.z) + "},"
                    + "\"localRotation\":{\"x\":" + Number(item.localRotation.x)
                    + ",\"y\":" + Number(item.localRotation.y)
                    + ",\"z\":" + Number(item.localRotation.z)
                    + ",\"w\":" + Number(item.localRotation.w) + "},"
                    + "\"batteryPercent\":" + item.batteryPercent
                    + "}";
                entries.Add(pretty ? indent + json : json);
            }
            // Pretty output has the form {"formatVersion":1,"capturedUtc":"…","items":[ then one
            // indented item per line, separated by commas, then ]}.
            return "{\"formatVersion\":" + document.formatVersion + ",\"capturedUtc\":\"" + EscapeJson(document.capturedUtc) + "\",\"items\":["
                + (pretty ? nl : string.Empty)
                + string.Join(pretty ? ",\n" : ",", entries)
                + (pretty ? nl : string.Empty)
                + "]}";
        }

        private static string JsonString(Match match)
        {
            // A failed match gives "", so a missing string key reads as empty, not null.
            if (!match.Success) return string.Empty;
            // Reverses only the escapes EscapeJson writes. Any other backslash sequence is kept as
            // it stands. One pass keeps an escaped backslash apart from the letter after it.
            return Regex.Replace(match.Groups[1].Value, "\\\\([\\\\\"nrt])", escape => escape.Groups[1].Value == "n" ? "\n"
                : escape.Groups[1].Value == "r" ? "\r" : escape.Groups[1].Value == "t" ? "\t" : escape.Groups[1].Value);
        }

        /// <summary>
        /// Finds the first "key": number in block and parses it with the invariant culture; it
        /// accepts forms like -1.5, .5, 2. and 1e-3 but not a leading '+'. No match or a failed
        /// parse gives fallback. For example, key "y" in "x":1.5,"y":-0.25 gives -0.25.
        /// </summary>
        private static float JsonFloat(string block, string key, float fallback)
        {
            Match match = Regex.Match(block, "\\\"" + key + "\\\"\\s*:\\s*(-?(?:[0-9]+(?:\\.[0-9]*)?|\\.[0-9]+)(?:[eE][+-]?[0-9]+)?)");
            float value;
            return match.Success && float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Reads only the shape SerializeDocument writes. It returns null for empty text or when no
        /// "items" array is found; otherwise it returns a document with one snapshot per top-level
        /// object in that array.
        /// </summary>
        private static PurchasedItemsDocument DeserializeDocument(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var document = new PurchasedItemsDocument();
            Match versionMatch = Regex.Match(json, "\\\"formatVersion\\\"\\s*:\\s*(\\d+)");
            // Only runs when digits were found; a number too large for int makes TryParse fail and
            // leaves formatVersion at 0, not the default 1.
            if (versionMatch.Success) int.TryParse(versionMatch.Groups[1].Value, out document.formatVersion);
            Match capturedMatch = Regex.Match(json, "\\\"capturedUtc\\\"\\s*:\\s*\\\"((?:\\\\.|[^\\\"])*)\\\"");
            document.capturedUtc = JsonString(capturedMatch);
            // The greedy, single-line match runs from the first "items" bracket to the last ']' in
            // the text, across newlines, so the item objects keep their own brackets.
            Match itemsMatch = Regex.Match(json, "\\\"items\\\"\\s*:\\s*\\[(.*)\\]", RegexOptions.Singleline);
            if (!itemsMatch.Success) return null;
            string itemsText = itemsMatch.Groups[1].Value;
            // A small scanner tracks brace depth outside string literals, so a '{' or '}' inside a
            // name does not split or join item objects.
            int depth = 0;
            int start = -1;
            bool inString = false;
            bool escaped = false;
            for (int index = 0; index < itemsText.Length; index++)
            {
                char character = itemsText[index];
                if (inString)
                {
                    // Inside a string, a backslash escapes exactly one following character, so \"
                    // does not end the string.
                    if (escaped) escaped = false;
                    else if (character == '\\') escaped = true;
                    else if (character == '"') inString = false;
                    continue;
                }
                if (character == '"') { inString = true; continue; }
                if (character == '{')
                {
                    if (depth == 0) start = index;
                    depth++;
                    continue;
                }
                // A stray '}' at depth 0 is ignored, and nothing is read until the closing brace
                // of a top-level object.
                if (character == '}' && depth > 0)
                {
                    depth--;
                    if (depth != 0 || start < 0) continue;
                    string block = itemsText.Substring(start, index - start + 1);
                    Match assetMatch = Regex.Match(block, "\\\"itemAsset\\\"\\s*:\\s*\\\"((?:\\\\.|[^\\\"])*)\\\"");
                    Match instanceMatch = Regex.Match(block, "\\\"instanceName\\\"\\s*:\\s*\\\"((?:\\\\.|[^\\\"])*)\\\"");
                    // [^}]* stops at the first '}', which works because the position and rotation
                    // objects have no nested objects; a missing object yields "", and JsonFloat
                    // then falls back.
                    string positionText = Regex.Match(block, "\\\"localPosition\\\"\\s*:\\s*\\{([^}]*)\\}").Groups[1].Value;
                    string rotationText = Regex.Match(block, "\\\"localRotation\\\"\\s*:\\s*\\{([^}]*)\\}").Groups[1].Value;
                    Match batteryMatch = Regex.Match(block, "\\\"batteryPercent\\\"\\s*:\\s*(-?\\d+)");
                    // -1 means no battery was recorded; a run of digits too large for int makes
                    // TryParse set it to 0.
                    int battery = -1;
                    if (batteryMatch.Success) int.TryParse(batteryMatch.Groups[1].Value, out battery);
                    // A missing position becomes the zero vector, and a missing rotation becomes
                    // identity because w falls back to 1.
                    document.items.Add(new PurchasedItemSnapshot
                    {
                        itemAsset = JsonString(assetMatch),
                        instanceName = JsonString(instanceMatch),
                        localPosition = new Vector3(JsonFloat(positionText, "x", 0f), JsonFloat(positionText, "y", 0f), JsonFloat(positionText, "z", 0f)),
                        localRotation = new Quaternion(JsonFloat(rotationText, "x", 0f), JsonFloat(rotationText, "y", 0f), JsonFloat(rotationText, "z", 0f), JsonFloat(rotationText, "w", 1f)),
                        batteryPercent = battery
                    });
                    // Resets the start marker so the next top-level '{' begins a fresh block.
                    start = -1;
                }
            }
            return document;
        }

        /// <summary>
        /// Returns the first active RoomVolume whose Truck flag is set, or null; with several
        /// trucks, which one comes first is not specified.
        /// </summary>
        private RoomVolume FindTruckRoom()
        {
            return FindObjectsOfType<RoomVolume>().FirstOrDefault(room => room != null && room.Truck);
        }

        /// <summary>
        /// Three checks in order: the object's own RoomVolumeCheck listing the truck room, then the
        /// world bounds of the room's enabled trigger colliders, then any enabled collider on the
        /// room. All bounds tests use the object's pivot position.
        /// </summary>
        private static bool IsInsideTruckRoom(GameObject go, RoomVolume truckRoom)
        {
            if (go == null || truckRoom == null) return false;

            var roomCheck = go.GetComponent<RoomVolumeCheck>();
            if (roomCheck != null && roomCheck.CurrentRooms != null
                && roomCheck.CurrentRooms.Any(room => room != null && room == truckRoom))
                return true;

            // Bounds are axis-aligned world boxes, so a rotated room collider covers a little more
            // than its shape; inactive child colliders are not returned.
            var roomColliders = truckRoom.GetComponentsInChildren<Collider>();

            var point = go.transform.position;
            foreach (var collider in roomColliders)
            {
                if (collider == null || !collider.enabled || !collider.isTrigger) continue;
                if (collider.bounds.Contains(point)) return true;
            }

            // The second pass accepts non-trigger colliders too, so a room built only from solid
            // colliders still counts.
            foreach (var collider in roomColliders)
            {
                if (collider == null || !collider.enabled) continue;
                if (collider.bounds.Contains(point)) return true;
            }

            return false;
        }
        /// <summary>
        /// Uses the same registry and filters as saving, but records only truck-local position,
        /// which restore uses to order candidates; rotation is not needed because restore writes
        /// the saved one.
        /// </summary>
        private List<RestorableCandidate> FindPurchasedTruckItems(RoomVolume truckRoom)
        {
            var results = new List<RestorableCandidate>();
            foreach (var attributes in GetPurchasedItemAttributes())
            {
                if (attributes == null || attributes.item == null) continue;
                GameObject go = GetPhysicalGameObject(attributes);
                if (go == null || go.GetComponent<ValuableObject>() != null) continue;
                string itemAsset = GetItemAssetName(attributes);
                if (string.IsNullOrEmpty(itemAsset) || !IsInsideTruckRoom(go, truckRoom)) continue;
                results.Add(new RestorableCandidate
                {
                    Object = go,
                    AssetName = itemAsset,
                    InstanceName = GetInstanceName(attributes),
                    LocalPosition = truckRoom.transform.InverseTransformPoint(go.transform.position)
                });
            }
            return results;
        }

        /// <summary>
        /// Calls SemiFunc.IsMasterClientOrSingleplayer by reflection when a static, parameterless
        /// bool method of that name exists. If it is missing, has another signature or throws, this
        /// returns true, so save and restore still run.
        /// </summary>
        private bool IsAuthority()
        {
            try
            {
                var semiFunc = typeof(ItemManager).Assembly.GetType("SemiFunc");
                var method = semiFunc != null ? semiFunc.GetMethod("IsMasterClientOrSingleplayer",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (method != null && method.ReturnType == typeof(bool) && method.GetParameters().Length == 0)
                    return (bool)method.Invoke(null, null);
            }
            catch (Exception exception) { _log.LogWarning("Could not check host authority: " + exception); }
            return true;
        }

        /// <summary>
        /// Returns true only after the new file is in place. A call with manual false, without
        /// authority, or while a restore is running returns false and leaves the status text
        /// unchanged.
        /// </summary>
        private bool CapturePurchasedTruckItems(bool manual)
        {
            try
            {
                if (!manual || !IsAuthority() || _restoreQueued) return false;
                RoomVolume truckRoom = FindTruckRoom();
                if (truckRoom == null)
                {
                    _uiStatus = "Save failed: truck not found. Try again inside the truck.";
                    return false;
                }
                var items = new List<PurchasedItemSnapshot>();
                List<ItemAttributes> purchasedItems = GetPurchasedItemAttributes();
                int detectedInsideTruck = 0;
                int skippedMissingAssetName = 0;
                int skippedValuables = 0;
                foreach (var attributes in purchasedItems)
                {
                    // Items with no item data are skipped before counting, so they do not show up
                    // in the log totals.
                    if (attributes == null || attributes.item == null) continue;
                    GameObject go = GetPhysicalGameObject(attributes);
                    if (go == null) continue;
                    if (go.GetComponent<ValuableObject>() != null) { skippedValuables++; continue; }
                    // Items outside the truck are counted in no total.
                    if (!IsInsideTruckRoom(go, truckRoom)) continue;
                    detectedInsideTruck++;
                    string itemAsset = GetItemAssetName(attributes);
                    if (string.IsNullOrEmpty(itemAsset)) { skippedMissingAssetName++; continue; }
                    // Stores rotation relative to the truck: local = inverse(truck) * world, so
                    // restore's truck * local gives back the same world rotation when the truck is
                    // oriented the same.
                    Quaternion relativeRotation = Quaternion.Inverse(truckRoom.transform.rotation) * go.transform.rotation;
                    var battery = go.GetComponent<ItemBattery>();
                    items.Add(new PurchasedItemSnapshot
                    {
                        itemAsset = itemAsset,
                        instanceName = GetInstanceName(attributes),
                        localPosition = truckRoom.transform.InverseTransformPoint(go.transform.position),
                        localRotation = relativeRotation,
                        batteryPercent = battery != null ? Mathf.RoundToInt(Mathf.Clamp(battery.batteryLife, 0f, 100f)) : -1
                    });
                }
                _log.LogInfo("Manual save scan: registeredPurchased=" + purchasedItems.Count
                    + ", insideTruck=" + detectedInsideTruck
                    + ", valuablesExcluded=" + skippedValuables
                    + ", missingAsset=" + skippedMissingAssetName
                    + ", savedCandidates=" + items.Count + ".");
                // An empty scan never overwrites the existing file, so a save made with the truck
                // still empty cannot wipe out a good layout.
                if (items.Count == 0)
                {
                    _uiStatus = "Nothing to save. No registered purchased items were found inside the truck.";
                    _log.LogWarning("Manual save skipped: ItemManager purchase registry contained no eligible items inside the truck. Existing layout preserved.");
                    return false;
                }

                // Sorting by asset name, instance name and position makes the item order the same
                // for the same layout each time.
                items = items.OrderBy(entry => entry.itemAsset, StringComparer.Ordinal)
                    .ThenBy(entry => entry.instanceName, StringComparer.Ordinal)
                    .ThenBy(entry => entry.localPosition.x)
                    .ThenBy(entry => entry.localPosition.y)
                    .ThenBy(entry => entry.localPosition.z)
                    .ToList();

                var document = new PurchasedItemsDocument
                {
                    formatVersion = 1,
                    capturedUtc = DateTime.UtcNow.ToString("o"),
                    items = items
                };
                string newJson = SerializeDocument(document, true);

                // Do not replace the existing save in place. Write a complete sibling
                // file first, flush it to disk, then promote it by rename/replace.
                string temporarySavePath = _savePath + ".tmp";
                string backupSavePath = _savePath + ".bak";
                // UTF-8 without a byte-order mark; Flush(true) also asks the OS to write its
                // buffers to disk before the swap.
                byte[] bytes = new UTF8Encoding(false).GetBytes(newJson);
                // FileMode.Create truncates any .tmp file left behind by an earlier failed save.
                using (var stream = new FileStream(temporarySavePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush(true);
                }
                if (File.Exists(_savePath))
                {
                    try
                    {
                        // Removes the old .bak first, so File.Replace can move the current save
                        // there.
                        if (File.Exists(backupSavePath)) File.Delete(backupSavePath);
                        // Puts the new file in the main file's place and moves the old contents
                        // into .bak in one call; the last argument tells it to ignore errors in
                        // merging file metadata.
                        File.Replace(temporarySavePath, _savePath, backupSavePath, true);
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Where File.Replace is unavailable, the same result is reached with copy,
                        // delete and move.
                        File.Copy(_savePath, backupSavePath, true);
                        File.Delete(_savePath);
                        File.Move(temporarySavePath, _savePath);
                    }
                    catch (IOException)
                    {
                        File.Copy(_savePath, backupSavePath, true);
                        File.Delete(_savePath);
                        File.Move(temporarySavePath, _savePath);
                    }
                }
                else
                {
                    // With no earlier save there is nothing to back up, so no .bak is written.
                    File.Move(temporarySavePath, _savePath);
                }
                // From now on Update may auto-restore for each new truck, even if no file existed
                // at startup.
                _savedLayoutExists = true;
                _restoreAttemptedThisSession = true; // manual save wins; do not overwrite the new layout with old restore data.
                _lastJson = newJson;
                _uiStatus = "Saved " + document.items.Count + " purchased item(s)!";
                _log.LogInfo("MANUAL SAVE: stored " + document.items.Count + " registry-confirmed purchased item(s); valuables excluded. Path: " + _savePath);
                return true;
            }
            catch (Exception exception)
            {
                _uiStatus = "Save failed. Check LogOutput.log.";
                if (_log != null) _log.LogError("TruckDecorator manual save failed: " + exception);
                return false;
            }
        }

        // -----------------------------------------------------------------
        // In-game control panel
        // -----------------------------------------------------------------

        private void OnGUI()
        {
            // The panel and the F6 shortcut are available only while the last scan found a truck,
            // so they can appear or vanish up to 2.5 seconds after the truck changes.
            if (_cachedTruckRoom == null) return;
            // OnGUI runs once per GUI event while GetKeyDown stays true all frame, so the shortcut
            // is taken only in the frame's one Repaint event.
            if (Event.current.type == EventType.Repaint && Input.GetKeyDown(KeyCode.F6)) CapturePurchasedTruckItems(true);

            // Places the 250-pixel panel 20 pixels from the right edge, but never closer than 10
            // to the left; on a 1920-pixel screen that puts it at x=1650.
            float panelX = Mathf.Max(10f, Screen.width - 250f - 20f);
            GUI.Box(new Rect(panelX - 8, 12, 250f + 16, 88), PluginName);
            // GUI.Button returns true on the event that completes the click, so the save runs once
            // per click.
            if (GUI.Button(new Rect(panelX, 36, 250f, 42f), "SAVE TRUCK LAYOUT"))
                CapturePurchasedTruckItems(true);
            GUI.Label(new Rect(panelX, 80, 250f, 20), _uiStatus);
            GUI.Label(new Rect(panelX, 98, 250f, 18), "Keyboard shortcut: F6");
        }

        /// <summary>
        /// One saved item: asset and instance names used for matching, plus pose relative to the
        /// truck transform.
        /// </summary>
        [Serializable]
        private sealed class PurchasedItemSnapshot
        {
            public string itemAsset;
            public string instanceName;
            public Vector3 localPosition;
            public Quaternion localRotation;
            /// <summary>
            /// -1 when the item had no ItemBattery, otherwise 0 to 100; it is written and parsed
            /// but not applied on restore.
            /// </summary>
            public int batteryPercent;
        }

        /// <summary>
        /// Root of the save file; SerializeDocument and DeserializeDocument read and write these
        /// fields by name.
        /// </summary>
        [Serializable]
        private sealed class PurchasedItemsDocument
        {
            /// <summary>
            /// Always written as 1.
            /// </summary>
            public int formatVersion = 1;
            public string capturedUtc;
            public List<PurchasedItemSnapshot> items = new List<PurchasedItemSnapshot>();
        }

        /// <summary>
        /// A live purchased item found inside the truck during a restore attempt, with the names
        /// and position used to pair it with a snapshot.
        /// </summary>
        private sealed class RestorableCandidate
        {
            public GameObject Object;
            public string AssetName, InstanceName;
            public Vector3 LocalPosition;
        }

        /// <summary>
        /// Coroutine that makes up to 15 matching attempts, 2 seconds apart. Its finally block
        /// always clears _restoreQueued, even when reading the file throws, and either ends the
        /// session's restores or schedules a retry 15 seconds later.
        /// </summary>
        private IEnumerator RestoreSavedLayout()
        {
            try
            {
                var document = DeserializeDocument(File.ReadAllText(_savePath));
                // An unreadable file ends the run without marking success, so the finally block
                // schedules another try.
                if (document == null || document.items == null)
                {
                    _log.LogWarning("Restore skipped: saved truck layout could not be read. Original save has been preserved.");
                    yield break;
                }

                // If an empty layout was written, restore from the backup
                // written before any replacement.
                if (document.items.Count == 0)
                {
                    // The .bak exists only after a save has replaced an earlier file.
                    string backupPath = _savePath + ".bak";
                    if (File.Exists(backupPath))
                    {
                        var backupDocument = DeserializeDocument(File.ReadAllText(backupPath));
                        if (backupDocument != null && backupDocument.items != null && backupDocument.items.Count > 0)
                        {
                            document = backupDocument;
                            string recoveredMirror = _savePath + ".recovered";
                            // The .recovered copy is made once and never overwritten, so a later
                            // empty backup cannot replace it.
                            if (!File.Exists(recoveredMirror)) File.Copy(backupPath, recoveredMirror, false);
                            _log.LogWarning("Main layout was empty; recovered " + document.items.Count + " purchased item(s) from the previous backup. A protected .recovered copy was kept.");
                        }
                    }
                }
                // Also reached when there is no .bak or it is empty; an empty layout never counts
                // as a success.
                if (document.items.Count == 0)
                {
                    _log.LogWarning("Restore skipped: current and backup layouts are empty. No empty layout will be treated as a successful restore.");
                    yield break;
                }

                var claimedCandidateIds = new HashSet<int>();
                int restored = 0;
                // 15 attempts at 2 seconds each give items roughly 30 seconds to spawn per run
                // before the 15-second retry delay.
                for (int attempt = 0; attempt < 15; attempt++)
                {
                    yield return new WaitForSecondsRealtime(2f);
                    RoomVolume truckRoom = FindTruckRoom();
                    // A missing truck uses up the attempt without changing any placements.
                    if (truckRoom == null) continue;
                    var candidates = FindPurchasedTruckItems(truckRoom);

                    // Rebuild claims from scene objects. If the game destroyed/respawned
                    // a previously restored instance, allow that snapshot to be matched
                    // again instead of silently leaving it empty.
                    // Keep only placements whose target physical object still exists.
                    var restorable = candidates.Where(candidate => candidate != null && candidate.Object != null).ToList();
                    // Candidates are only items currently inside the truck, so a placed object
                    // that left the truck also loses its claim here.
                    var liveObjectIds = new HashSet<int>(restorable.Select(candidate => candidate.Object.GetInstanceID()));
                    foreach (int oldSnapshotIndex in _restoredSnapshotToCandidate.Keys.ToList())
                    {
                        if (!liveObjectIds.Contains(_restoredSnapshotToCandidate[oldSnapshotIndex]))
                            _restoredSnapshotToCandidate.Remove(oldSnapshotIndex);
                    }
                    // Objects already placed are claimed from the start, so they are never moved
                    // to a second snapshot.
                    claimedCandidateIds = new HashSet<int>(_restoredSnapshotToCandidate.Values);

                    var restoredThisAttempt = new List<KeyValuePair<int, RestorableCandidate>>();

                    // Match by the captured game asset names, not by current
                    // scene order or sorted order.
                    foreach (var savedGroup in Enumerable.Range(0, document.items.Count).Where(index => !_restoredSnapshotToCandidate.ContainsKey(index))
                        .GroupBy(index => document.items[index].itemAsset, StringComparer.Ordinal))
                    {
                        // Within one asset group, unplaced snapshots and candidates are both
                        // sorted by truck-local x, then y, then z. If no instance names match,
                        // saved items at x=-1 and x=2 with candidates at x=0.5 and x=3 pair -1
                        // with 0.5 and 2 with 3.
                        var ordered = savedGroup.OrderBy(index => document.items[index].localPosition.x)
                            .ThenBy(index => document.items[index].localPosition.y)
                            .ThenBy(index => document.items[index].localPosition.z).ToList();
                        var assetCandidates = candidates.Where(candidate => candidate != null && candidate.Object != null && string.Equals(candidate.AssetName, savedGroup.Key, StringComparison.Ordinal))
                            .OrderBy(candidate => candidate.LocalPosition.x)
                            .ThenBy(candidate => candidate.LocalPosition.y)
                            .ThenBy(candidate => candidate.LocalPosition.z)
                            .ToList();

                        foreach (int savedIndex in ordered)
                        {
                            PurchasedItemSnapshot savedItem = document.items[savedIndex];
                            RestorableCandidate candidate = null;
                            // An exact instance-name match wins over position order when the
                            // snapshot recorded a name.
                            if (!string.IsNullOrEmpty(savedItem.instanceName))
                            {
                                candidate = assetCandidates.FirstOrDefault(item =>
                                    !claimedCandidateIds.Contains(item.Object.GetInstanceID()) &&
                                    string.Equals(item.InstanceName, savedItem.instanceName, StringComparison.Ordinal));
                            }
                            // Otherwise the snapshot takes the first unclaimed candidate in
                            // position order.
                            if (candidate == null)
                                candidate = assetCandidates.FirstOrDefault(item =>
                                    !claimedCandidateIds.Contains(item.Object.GetInstanceID()));
                            // A snapshot with no free candidate stays unplaced and is tried again
                            // next attempt.
                            if (candidate == null) continue;
                            int candidateId = candidate.Object.GetInstanceID();
                            // Claiming at once keeps a later snapshot in this attempt from taking
                            // the same object.
                            claimedCandidateIds.Add(candidateId);
                            restoredThisAttempt.Add(new KeyValuePair<int, RestorableCandidate>(savedIndex, candidate));
                        }
                    }

                    // Moves are applied after all matching is done, so the positions used for
                    // ordering are the ones read at the start of this attempt.
                    foreach (var pair in restoredThisAttempt)
                    {
                        var savedItem = document.items[pair.Key];
                        Transform trans = pair.Value.Object.transform;
                        // Converts the truck-local pose back to world space with the current truck
                        // transform, so a truck in a different world position still gets the same
                        // layout.
                        trans.position = truckRoom.transform.TransformPoint(savedItem.localPosition);
                        trans.rotation = truckRoom.transform.rotation * savedItem.localRotation;
                        var body = pair.Value.Object.GetComponent<Rigidbody>();
                        // Only non-kinematic bodies have their velocity reset, so a placed item
                        // does not keep the motion it had before the move.
                        if (body != null && !body.isKinematic)
                        {
                            body.velocity = Vector3.zero;
                            body.angularVelocity = Vector3.zero;
                        }
                        // Recording the placement keeps the object from being moved again in later
                        // attempts or later runs while it stays inside the truck.
                        _restoredSnapshotToCandidate[pair.Key] = pair.Value.Object.GetInstanceID();
                    }

                    // One failed attempt does not mean the saved layout is
                    // empty. Keep polling until every saved item has been matched.
                    if (_restoredSnapshotToCandidate.Count >= document.items.Count)
                    {
                        restored = document.items.Count;
                        _restoreSucceededThisSession = true;
                        break;
                    }
                }

                if (_restoreSucceededThisSession)
                {
                    _log.LogInfo("Restored saved positions/rotations for all " + restored + " purchased truck item(s).");
                }
                else
                {
                    // Builds one "asset=unclaimed/missing" entry for each asset with unplaced
                    // snapshots; for example, Cart=0/2 means two Cart snapshots are unplaced and
                    // no unclaimed Cart is in the truck.
                    var truckRoom = FindTruckRoom();
                    List<RestorableCandidate> finalCandidates = truckRoom != null
                        ? FindPurchasedTruckItems(truckRoom)
                        : new List<RestorableCandidate>();
                    var missingAssets = document.items
                        .Select((item, index) => new { item, index })
                        .Where(entry => entry.item != null && !string.IsNullOrEmpty(entry.item.itemAsset) && !_restoredSnapshotToCandidate.ContainsKey(entry.index))
                        .GroupBy(entry => entry.item.itemAsset, StringComparer.Ordinal)
                        .OrderBy(group => group.Key, StringComparer.Ordinal)
                        .ToList();
                    var remainingReport = new List<string>();
                    foreach (var group in missingAssets)
                    {
                        int unclaimed = finalCandidates.Count(candidate =>
                            string.Equals(candidate.AssetName, group.Key, StringComparison.Ordinal) &&
                            _restoredSnapshotToCandidate.Values.Contains(candidate.Object.GetInstanceID()) == false);
                        remainingReport.Add(group.Key + "=" + unclaimed + "/" + group.Count());
                    }
                    _log.LogWarning("Partial restore: restored " + _restoredSnapshotToCandidate.Count + "/" + document.items.Count
                        + " purchased item(s). Still waiting for: "
                        + (remainingReport.Count > 0 ? string.Join(", ", remainingReport.ToArray()) : "items to spawn")
                        + ". Already-restored items will not be moved again; saved layout preserved. Will retry in 15 seconds.");
                }
            }
            finally
            {
                // Runs on completion, on yield break and on an exception alike; clearing the flag
                // here lets QueueRestore and manual saves proceed.
                _restoreQueued = false;
                if (_restoreSucceededThisSession)
                    _restoreAttemptedThisSession = true;
                else
                {
                    // A failed run clears the attempted flag and sets the retry time; Update then
                    // queues a new run after 15 seconds, and it resumes from the placements kept
                    // in the dictionary.
                    _restoreAttemptedThisSession = false;
                    _nextRestoreRetryTime = Time.unscaledTime + 15f;
                }
            }
        }
    }
}
