/*
 * Keeps several copies of player save data in numbered folders under persistentDataPath/Saves. An
 * index of SaveData entries is stored as JSON in a file named data.exe in that folder. Start reads
 * the index, sorts it by slot and creates one SaveGameNode per entry. SaveGame replaces the entry
 * whose guid matches the current player or appends a new one, rewrites the index, copies the
 * current saves into the slot folder, and rebuilds the list. Loading a slot copies its folder
 * back, turns off saving and quits the app; NewGame does the same after deleting the save files.
 */
using System.IO;
using TMPro;
using UnityEngine;
using System.Linq;

public class SaveGameNode : MonoBehaviour
{
    public TextMeshProUGUI _guid;
    public TextMeshProUGUI _timestamp;
    public TextMeshProUGUI _credits;
    public TextMeshProUGUI _level;
    public TextMeshProUGUI _slot;

    private SaveData _data;

    public void Init(SaveData data)
    {
        // The entry is kept so that LoadGame can use its slot.
        _data = data;

        _guid.text = string.Format("GUID: {0}", _data.guid);
        _timestamp.text = string.Format("Timestamp: {0}", _data.timestamp);
        _credits.text = string.Format("Credits: {0}", _data.credits);
        _level.text = string.Format("Level: {0}", _data.level);
        _slot.text = string.Format("Slot {0}", _data.slot);
    }

    public void LoadGame()
    {
        // Goes through the static instance, so a SaveGameWindow must still exist when a node is
        // clicked.
        SaveGameWindow.instance.LoadGame(_data.slot);
    }

    /// <summary>
    /// Credits and level are stored as formatted strings. Slot is the only int, and it names the
    /// folder under Saves.
    /// </summary>
    public class SaveData
    {
        public string guid;
        public string timestamp;
        public string credits;
        public string level;

        public int slot;

        public void SetData()
        {
            PersistedData d = DataPersister.instance._data;
            this.guid = d.guid;
            this.timestamp = System.DateTime.Now.ToString();
            // N0 adds group separators and no decimals, so 1234567 shows as 1,234,567 in an
            // English culture.
            this.credits = d.numCoins.ToString("N0");
            // The slot is not set here. SaveGame assigns it after searching the list.
            this.level = d.xpLevel.ToString();
        }
    }
}

public class SaveGameWindow : MonoBehaviour
{
    public TextMeshProUGUI _guid;

    public GameObject _nodePrefab;

    public Transform _nodeRoot;

    private SaveGameNode.SaveData[] _data;

    private static string SAVE_PATH { get { return Path.Combine(Application.persistentDataPath, "Saves"); } }

    public static SaveGameWindow instance;

    private void Start()
    {
        // instance is set in Start, not Awake, and is cleared again in OnDestroy.
        instance = this;
        _guid.text = string.Format("GUID: {0}", DataPersister.instance._data.guid);

        string dataText = Path.Combine(SAVE_PATH, "data.exe");
        // Nothing is listed when the folder or the index file is missing, or when the JSON
        // deserializes to null.
        if (Directory.Exists(SAVE_PATH) && File.Exists(dataText))
        {
            string text = File.ReadAllText(dataText);
            _data = JsonFx.Json.JsonReader.Deserialize<SaveGameNode.SaveData[]>(text);
            
            if (_data != null)
            {
                // Sorted by slot, so nodes appear in slot order whatever order the file holds.
                _data = _data.OrderBy(d => d.slot).ToArray();

                for (int i=0, Length = _data.Length; i<Length; i++)
                {
                    GameObject node = Instantiate(_nodePrefab) as GameObject;
                    node.GetComponent<SaveGameNode>().Init(_data[i]);
                    node.transform.SetParent(_nodeRoot, false);
                }
            }
        }
    }

    public void Hide()
    {
        GameObject.Destroy(gameObject);
    }

    public void CopyGuidToClipboard()
    {
        GUIUtility.systemCopyBuffer = DataPersister.instance._data.guid;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public void SaveGame()
    {
        System.Collections.Generic.List<SaveGameNode.SaveData> list = 
            new System.Collections.Generic.List<SaveGameNode.SaveData>();

        // Starts from the entries Start loaded, so the rewritten index keeps every known entry.
        if (_data != null && _data.Length > 0)
        {
            list.AddRange(_data);
        }

        SaveGameNode.SaveData data = new SaveGameNode.SaveData();
        data.SetData();

        bool hasData = false;
        // A matching guid reuses its list position as the slot; since Start sorted by slot, this
        // equals the old slot when slots run 0, 1, 2 without gaps. With no match the slot is the
        // list count, so three existing entries give slot 3.
        for (int i = 0, l = list.Count; i < l; i++)
        {
            if (list[i].guid == data.guid)
            {
                data.slot = i;
                list[i] = data;
                hasData = true;
                break;
            }
        }

        if (!hasData)
        {
            data.slot = list.Count;
            list.Add(data);
        }

        // Check save path
        if (!Directory.Exists(SAVE_PATH))
        {
            Directory.CreateDirectory(SAVE_PATH);
        }

        // Save directory
        string savePath = Path.Combine(SAVE_PATH, data.slot.ToString());
        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }

        File.WriteAllText(Path.Combine(SAVE_PATH, "data.exe"), JsonFx.Json.JsonWriter.Serialize(list));

        // Save information about current player data
        DataPersister.instance.SaveData(false, false);
        DataPersister.instance.CopySaves(savePath, false);

        this.ReloadData();
    }

    private void ReloadData()
    {
        // Destroy is deferred until the end of the frame, so childCount stays stable during this
        // loop while the old nodes are removed.
        for (int i = 0, l = _nodeRoot.childCount; i < l; i++)
        {
            Destroy(_nodeRoot.GetChild(i).gameObject);
        }

        // Calls Start directly to reread the index and rebuild the nodes. This also reassigns
        // instance and the guid label.
        Start();
    }

    public void LoadGame(int slot)
    {
        // Begin copying
        if (DataPersister.instance.CopySaves(Path.Combine(SAVE_PATH, slot.ToString()), true))
        {
            // Runs only when CopySaves reports success. Saving is then turned off before the app
            // quits.
            DataPersister.instance._allowSaves = false;

            Application.Quit();
        }
    }

    public void NewGame()
    {
        DataPersister.instance.DeleteSaveFiles();

        DataPersister.instance._allowSaves = false;

        Application.Quit();
    }
}
