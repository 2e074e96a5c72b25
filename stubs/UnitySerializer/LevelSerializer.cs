// Stand-in for the Unity Serializer plug-in: a small working replacement. SerializeLevel captures the stored state
// of every live object (active flag, transform, and each component's fields by the storage attributes) as JSON;
// LoadSavedLevel loads the saved scene and restores that state, re-instantiating prefab-made objects. RoomManager
// keeps each room's state across visits; SaveGame/SavedGames keep saves in PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)] public class SerializeAll : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class SerializeThis : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class DoNotSerialize : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public class DoNotSerializePublicAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public class DontStoreAttribute : Attribute { }

// Marks an object whose state is stored; a load puts it back, or removes it from the scene when it was gone.
public class StoreInformation : MonoBehaviour { }

// Marks a stored object made from a prefab, so a load makes it again from that prefab.
public class PrefabIdentifier : StoreInformation { }

public class Lookup<TK, TR> : Dictionary<TK, TR> where TR : new()
{
    public new TR this[TK key]
    {
        get { TR v; if (!TryGetValue(key, out v)) base[key] = v = new TR(); return v; }
        set { base[key] = value; }
    }
}

public static class JSONLevelSerializer
{
    public static string SaveObjectTree(this GameObject root) { return StoredState.Capture(new[] { root }, null).ToJson(); }
}

public static class RoomManager
{
    static Dictionary<string, string> sRooms = new Dictionary<string, string>();

    public static void LoadRoom(string name)
    {
        if (Application.loadedLevelName != "") sRooms[Application.loadedLevelName] = StoredState.Capture(StoredState.SceneRoots(false), Application.loadedLevelName).ToJson();
        Player.LoadLevelNow(name);
        string saved;
        if (sRooms.TryGetValue(name, out saved)) StoredState.Restore(JsonMapper.ToObject(saved), false);
    }
}

public static class LevelSerializer
{
    public class SaveEntry
    {
        public string Name, Level, Data;
        public DateTime When;
        public string Caption { get { return string.Format("{0} - {1} - {2:g}", Name, Level, When); } }
        public void Delete()
        {
            foreach (List<SaveEntry> list in SavedGames.Values) list.Remove(this);
            Persist();
        }
    }

    const string PrefsKey = "_Save_Game_Data_";
    static Lookup<string, List<SaveEntry>> sSaved;
    public static string PlayerName = "";
    public static bool IsDeserializing;
    public static event Action GameSaved;
    public static event Action Deserialized;
    public static event Action<string, float> Progress;

    public static Lookup<string, List<SaveEntry>> SavedGames
    {
        get
        {
            if (sSaved == null)
            {
                sSaved = new Lookup<string, List<SaveEntry>>();
                if (PlayerPrefs.HasKey(PrefsKey))
                    foreach (JsonData e in (IList)JsonMapper.ToObject(PlayerPrefs.GetString(PrefsKey)))
                        sSaved[(string)e["player"]].Add(new SaveEntry { Name = (string)e["name"], Level = (string)e["level"], Data = (string)e["data"], When = DateTime.Parse((string)e["when"], CultureInfo.InvariantCulture) });
            }
            return sSaved;
        }
    }

    static void Persist()
    {
        JsonData all = new JsonData(); all.SetJsonType(JsonType.Array);
        foreach (KeyValuePair<string, List<SaveEntry>> kv in SavedGames)
            foreach (SaveEntry s in kv.Value)
            {
                JsonData e = new JsonData();
                e["player"] = kv.Key; e["name"] = s.Name; e["level"] = s.Level; e["data"] = s.Data; e["when"] = s.When.ToString("o", CultureInfo.InvariantCulture);
                all.Add(e);
            }
        PlayerPrefs.SetString(PrefsKey, all.ToJson());
    }

    public static string SerializeLevel()
    {
        JsonData d = StoredState.Capture(StoredState.SceneRoots(true), Application.loadedLevelName);
        return d.ToJson();
    }

    public static void SaveGame(string name)
    {
        SavedGames[PlayerName].Insert(0, new SaveEntry { Name = name, Level = Application.loadedLevelName, When = DateTime.Now, Data = SerializeLevel() });
        Persist();
        GameSaved?.Invoke();
    }

    public static void LoadSavedLevel(string data)
    {
        IsDeserializing = true;
        try
        {
            JsonData d = JsonMapper.ToObject(data);
            Progress?.Invoke("Loading", 0f);
            Player.LoadLevelNow((string)d["level"]);
            StoredState.Restore(d, true);
            Progress?.Invoke("Loading", 1f);
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                go.SendMessage("OnDeserialized", null, SendMessageOptions.DontRequireReceiver);
        }
        finally { IsDeserializing = false; }
        Deserialized?.Invoke();
    }
}
