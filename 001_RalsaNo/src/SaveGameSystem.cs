/*
 * Writes and reads save files in Unity's persistent data directory and handles quick, auto,
 * ironman and named saves. Each file starts with an 8-byte offset, followed by a metadata block,
 * the SaveData holding the GameState, and last a StringCacher at that offset. SaveToFile writes
 * this layout, and LoadGameData, LoadGameDataOld and GetSaveMetadata read it back. Quick and auto
 * saves rotate among up to five numbered files per prefix, and ironman keeps one file per city,
 * guarded by a backup. The autoSaving flag keeps the auto and ironman coroutines from writing at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class SaveGameSystem
    {
        private const string SavegameFilenamePrefix = "Savegame";
        private const string SavegameFilenameExtension = ".game";
        private const string SavegameAutosavePrefix = "Savegame_Auto";
        private const string IronmanNamePrefix = "Savegame_Ironman";
        private static readonly string SavegameQuickPrefix = "Savegame_Quick";

        /// <summary>
        /// GetLatestQuicksave gives null when there is no quick save. The path then becomes just
        /// the directory with a trailing separator, and File.Exists reports false for that.
        /// </summary>
        public bool HasQuickSave => File.Exists(GetSaveFullPath(GetLatestQuicksave()));
        
        /// <summary>
        /// Saving is refused while the city map's takeoff manager reports being in the air.
        /// </summary>
        public bool CanSave => !SystemsManager.Instance.MapManager.CityMap.TakeoffManager.IsInAir;

        /// <summary>
        /// Set from the metadata of the last loaded file. It is 0 for files read through the old
        /// layout and -1 after ResetLastBuildNumber.
        /// </summary>
        public static int LastLoadedBuildNumber { get; protected set; }

        public static void ResetLastBuildNumber()
        {
            LastLoadedBuildNumber = -1;
        }
        
        private GameState gameState;

        private float lastAutoSave;

        private float minTimeBetweenAutosaves;

        private float autoSaveInterval;

        /// <summary>
        /// Shared by the AutoSave and IronmanSave coroutines. While it is set, another request
        /// skips writing but still runs its callback.
        /// </summary>
        private bool autoSaving;
        
        private static string GetNumberedSaveFileName(string prefix, int number)
        {
            return GetSaveFileName(prefix + number);
        }
        
        private static string SavegameDirectory => Application.persistentDataPath;

        public SaveGameSystem(GameState gameState, InputManager inputManager)
        {
            this.gameState = gameState;

            // The null-conditional lets the system be built without input; the key bindings are
            // then simply not registered.
            inputManager?.RegisterKeyPressed(KeyId.QuickSave, QuickSave, false);
            inputManager?.RegisterKeyPressed(KeyId.QuickLoad, QuickLoad, false);

            // The autosave interval counts from construction time.
            lastAutoSave = Time.unscaledTime;

            minTimeBetweenAutosaves = GameConfig.Config.GetValue<float>("config.min-time-between-autosave");
            autoSaveInterval = GameConfig.Config.GetValue<float>("config.autosave-interval");
        }

        public void QuickSave()
        {
            // Ironman mode forbids quick saves, just as QuickLoad forbids quick loads.
            if (GameUtils.IsIronmanMode)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("general.not-available-ironman"), "error");
                return;
            }

            if (!CanSave)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
                return;
            }

            var data = new SaveData();
            data.gameState = gameState;

            // Picks which of the up to five quick save files to write; see GetNextNumberedSave.
            var filename = GetNextNumberedSave(SavegameQuickPrefix);

            SaveToFile(GetCurrentMetadata(filename, "Quick Save"), data, filename);
        }

        public void AutoSave(bool ignoreLastSaveTime, System.Action callback)
        {
            // Every early exit still invokes the callback, so a caller waiting on it can continue.
            if (DebugSettings.Instance.disableAutosave)
            {
                callback?.Invoke();
                return;
            }
            
            if (!CanSave)
            {
                callback?.Invoke();
                return;
            }

            // Just set the timer so the game doesn't freeze at login.
            if (!ignoreLastSaveTime)
            {
                lastAutoSave  = Time.unscaledTime;
                
                callback?.Invoke();
                return;
            }

            // In ironman mode the autosave becomes a save of the single per-city ironman file, and
            // the timer restarts before that coroutine starts.
            if (GameUtils.IsIronmanMode)
            {
                lastAutoSave = Time.unscaledTime;
                IronmanSave(callback);
                return;
            }
            
            // The write runs as a coroutine so the saving panel can appear before the blocking
            // serialization.
            CoroutineRunner.Instance.StartCoroutine(DoAutoSave());
            
            IEnumerator DoAutoSave()
            {
                if (!autoSaving)
                {
                    autoSaving = true;

                    SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(true);
                    
                    // Waits one frame after the panel is shown before writing.
                    yield return null;

                    try
                    {
                        var data = new SaveData();
                        data.gameState = gameState;

                        var filename = GetNextNumberedSave(SavegameAutosavePrefix);
                        
                        SaveToFile(GetCurrentMetadata(filename, "Auto Save"), data, filename);
                        // The timer restarts only on success. A failure is logged, and the panel
                        // is still hidden below.
                        lastAutoSave = Time.unscaledTime;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                    
                    SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(false);
                    autoSaving = false;
                }
                
                callback?.Invoke();
            }
        }
        
        public void IronmanSave(System.Action callback)
        {
            CoroutineRunner.Instance.StartCoroutine(DoAutoSave());
            
            IEnumerator DoAutoSave()
            {
                if (!autoSaving)
                {
                    autoSaving = true;

                    SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(true);
                    
                    // Two frames pass before the write, giving the saving panel time to appear.
                    yield return null;
                    yield return null;

                    string filename = null;
                    string renamedOldSave = null;
                    try
                    {
                        filename = GetFileNameFromSaveName(IronmanNamePrefix + "_" + Utils.MakeValidFilename(gameState.cityName));

                        // An existing file is moved aside first so a failed write can be rolled
                        // back.
                        if (CheckIronmanSaveExists(gameState.cityName))
                        {
                            var backupPath = GetSaveFullPath("Bak_" + filename);

                            Debug.Log("Renaming old save to " + backupPath);
                            File.Move(GetSaveFullPath(filename), backupPath);
                            renamedOldSave = backupPath;
                        }
                        
                        var data = new SaveData();
                        data.gameState = gameState;
                        
                        SaveToFile(GetCurrentMetadata(filename, gameState.cityName), data, filename);

                        if (!string.IsNullOrEmpty(renamedOldSave))
                        {
                            Debug.Log("Save successful, deleting old save");
                            var oldSave = renamedOldSave;
                            // Cleared before the delete, so that if the delete throws, the catch
                            // does not restore the backup over the new save.
                            renamedOldSave = null;
                            File.Delete(oldSave);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);

                        // Rollback removes the partial new file and moves the backup back into
                        // place. Errors here are only logged.
                        if (!string.IsNullOrEmpty(renamedOldSave) && File.Exists(renamedOldSave))
                        {
                            try
                            {
                                File.Delete(GetSaveFullPath(filename));
                                File.Move(renamedOldSave, GetSaveFullPath(filename));
                            }
                            catch (System.Exception restoreException)
                            {
                                Debug.LogException(restoreException);
                            }
                        }
                    }
                    
                    SystemsManager.Instance.savingMessagePanel.gameObject.SetActive(false);
                    autoSaving = false;
                }
                
                callback?.Invoke();
            }
        }

        public static bool CheckIronmanSaveExists(string cityName)
        {
            return CheckSaveExists(GetFileNameFromSaveName(IronmanNamePrefix + "_" + Utils.MakeValidFilename(cityName)));
        }
        
        public static bool CheckSaveExists(string filename)
        {
            return File.Exists(GetSaveFullPath(filename));
        }
        
        public void DeleteIronman()
        {
            try
            {
                DeleteGame(GetFileNameFromSaveName(IronmanNamePrefix + "_" + Utils.MakeValidFilename(gameState.cityName)));
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Static so it can serve as the quick-load key handler. It loads the most recently written
        /// quick save.
        /// </summary>
        public static void QuickLoad()
        {
            if (GameUtils.IsIronmanMode)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("general.not-available-ironman"), "error");
                return;
            }
            
            LoadGame(GetLatestQuicksave());
        }

        public static SaveGameMetadata GetCurrentMetadata(string fileName, string name)
        {
            var metadata = new SaveGameMetadata();

            metadata.fileName = fileName;
            metadata.name = name;
            
            UpdateMetadata(metadata);
            
            return metadata;
        }
        
        public static void UpdateMetadata(SaveGameMetadata metadata)
        {
            metadata.screenshot = GameUtils.TakeSavePreviewScreenshot();
            metadata.date = System.DateTime.Now;
            metadata.buildNum = GameConfig.VersionBuildNumber;
            // The null-conditional chain lets metadata be built without SystemsManager or its
            // TimeManager, giving a play time of 0.
            metadata.playTime = SystemsManager.Instance?.TimeManager?.GameTime ?? 0;
            metadata.ironman = GameUtils.IsIronmanMode;
            
            string cityName = "Unknown City";
            int unitCount = 0;
            if (SystemsManager.Instance != null)
            {
                cityName = GameUtils.CityName;
                unitCount = GameUtils.GetSharedItemCount("worker");
            }

            metadata.desc = TextUtils.GetText("windows.saveload.save-desc-format", cityName, unitCount);
        }
        
        public void SaveGame(SaveGameMetadata saveMetadata)
        {
            if (!CanSave)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
                return;
            }

            var data = new SaveData();
            data.gameState = gameState;

            // Writes to the file name already set on the metadata, so callers must fill fileName
            // first, for instance through GetCurrentMetadata.
            SaveToFile(saveMetadata, data, saveMetadata.fileName);
        }
        
        public static void LoadGame(string fileName)
        {
            var data = LoadGameData(fileName);

            // Reload the config as the save game file may use an older version
            GameConfig.ResetConfig(null);
            
            GameStarterScript.LoadGame(data.gameState);
        }

        public static List<SaveGameMetadata> GetAllMetadatas()
        {
            var metaDatas = new List<SaveGameMetadata>();

            // Only names ending in the save extension are read, newest first. A file whose
            // metadata cannot be read is skipped instead of failing the whole list.
            foreach (var file in (from x in new DirectoryInfo(SavegameDirectory).GetFiles() where x.FullName.EndsWith(SavegameFilenameExtension) orderby x.LastWriteTime descending select x))
            {
                var path = Path.GetFileName(file.Name);

                try
                {
                    var metaData = GetSaveMetadata(path);
                    // fileName is not serialized, so it is restored here from the actual file
                    // name.
                    metaData.fileName = path;

                    if (string.IsNullOrEmpty(metaData.name))
                    {
                        metaData.name = path;
                    }

                    metaDatas.Add(metaData);
                }
                catch (System.Exception)
                {
                    continue;
                }
            }

            return metaDatas;
        }

        public static void DeleteGame(string fileName)
        {
            File.Delete(GetSaveFullPath(fileName));
        }

        public static string GetFileNameFromSaveName(string saveName)
        {
            return GetSaveFileName(Utils.MakeValidFilename(saveName));
        }

        public static string GetNextNumberedSave(string prefix, int maxFiles = 5)
        {
            // Candidates are all files whose name starts with the prefix, oldest write first, so
            // the default choice is the oldest file, which gets overwritten.
            var files = new DirectoryInfo(SavegameDirectory).GetFiles().Where(x => x.Name.StartsWith(prefix)).OrderBy(x => x.LastWriteTime).ToList();
            string filename = files.FirstOrDefault()?.Name  ?? GetNumberedSaveFileName(prefix, 1);

            // With fewer than maxFiles matches, at most maxFiles-1 numbered names can exist, so
            // the loop always finds a free one. For example, with Savegame_Quick1, 2 and 4
            // present, it returns Savegame_Quick3.game. Once all five exist, the oldest is reused.
            if (files.Count < maxFiles)
            {
                for (int i = 1; i <= maxFiles; i++)
                {
                    string fn = GetNumberedSaveFileName(prefix, i);

                    if (!File.Exists(GetSaveFullPath(fn)))
                    {
                        filename = fn;
                        break;
                    }
                }
            }
            
            return filename;
        }

        public static string GetLatestQuicksave()
        {
            // Returns null when no quick save exists.
            return (from x in new DirectoryInfo(SavegameDirectory).GetFiles() where x.Name.StartsWith(SavegameQuickPrefix) orderby x.LastWriteTime descending select x).ToList().FirstOrDefault()?.Name ?? null;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Once the interval has passed it calls AutoSave with ignoreLastSaveTime false. That
            // takes the branch that only restarts the timer.
            if (Time.unscaledTime >= lastAutoSave + autoSaveInterval)
            {
                AutoSave(false, null);
            }
        }

        private static string GetSaveFileName(string filePrefix)
        {
            return string.Format("{0}{1}", filePrefix, SavegameFilenameExtension);
        }

        private static string GetSaveFullPath(string fileName)
        {
            return SavegameDirectory + Path.DirectorySeparatorChar + fileName;
        }

        private void SaveToFile(SaveGameMetadata metadata, SaveData data, string fileName)
        {
            // Subscribers get a chance to update state before it is serialized.
            SystemsManager.Instance?.PubsubManager?.DispatchBeforeSavingGame();

            // FileMode.Create truncates an existing file, so a rotated save is overwritten in
            // place.
            Stream stream = File.Open(GetSaveFullPath(fileName), FileMode.Create);
            try
            {
                // The first 8 bytes are skipped now and filled at the end with the cacher's
                // offset.
                stream.Seek(8, SeekOrigin.Begin);
                // A fresh cacher is installed for the length of the write and cleared afterwards,
                // on success or failure.
                StringCacher.instance = new StringCacher();

                var formatter = new BinaryFormatter
                {
                    Binder = new VersionDeserializationBinder()
                };

                Debug.Log("Writing to disk");
                formatter.Serialize(stream, new SaveGameMetadataSerializer { metadata = metadata });
                formatter.Serialize(stream, data);

                // The cacher is written last, after anything serialized before it could add
                // strings, and its start offset is recorded. A long converts to exactly 8 bytes,
                // matching the header the loaders read.
                var pos = stream.Position;
                formatter.Serialize(stream, StringCacher.instance);

                stream.Seek(0, SeekOrigin.Begin);
                var bytes = System.BitConverter.GetBytes(pos);
                stream.Write(bytes, 0, 8);

                stream.Close();
                StringCacher.instance = null;
            }
            catch (System.Exception)
            {
                stream.Close();
                StringCacher.instance = null;
                throw;
            }
        }

        /// <summary>
        /// Reads files laid out without the metadata block, where the SaveData starts directly at
        /// offset 8. The build number is reported as 0.
        /// </summary>
        private static SaveData LoadGameDataOld(string fileName)
        {
            Stream stream = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            try
            {
                var formatter = new BinaryFormatter
                {
                    Binder = new VersionDeserializationBinder()
                };
                
                Debug.Log("Loading game old");
                LastLoadedBuildNumber = 0;

                var bytes = new byte[8];
                stream.Read(bytes,0,8);
                var pos = System.BitConverter.ToInt64(bytes,0);

                // The cacher is read first so it is already installed while the SaveData is
                // deserialized.
                stream.Seek(pos, SeekOrigin.Begin);
                StringCacher.instance = (StringCacher)formatter.Deserialize(stream);

                stream.Seek(8, SeekOrigin.Begin);

                SaveData data = formatter.Deserialize(stream) as SaveData;
                
                StringCacher.instance = null;
                stream.Close();
                return data;
            }
            catch (System.Exception)
            {
                stream.Close();
                throw;
            }
        }

        private static SaveGameMetadata GetSaveMetadata(string fileName)
        {
            Stream stream = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            try
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new VersionDeserializationBinder();

                // Reads only the metadata block right after the header; the cacher and the
                // SaveData are not read.
                stream.Seek(8, SeekOrigin.Begin);
                
                var metadata = ((SaveGameMetadataSerializer) formatter.Deserialize(stream)).metadata;
                
                stream.Close();
                return metadata;
            }
            catch (System.Exception)
            {
                stream.Close();
                throw;
            }
        }
        
        private static SaveData LoadGameData(string fileName)
        {
            Stream stream = File.Open(GetSaveFullPath(fileName), FileMode.Open);
            try
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new VersionDeserializationBinder();
                
                Debug.Log("Loading game");

                var bytes = new byte[8];
                stream.Read(bytes,0,8);
                var pos = System.BitConverter.ToInt64(bytes,0);

                // Jumps to the offset from the header to load the cacher before anything else,
                // then returns to offset 8.
                stream.Seek(pos, SeekOrigin.Begin);
                StringCacher.instance = (StringCacher)formatter.Deserialize(stream);

                stream.Seek(8, SeekOrigin.Begin);
                try
                {
                    var metadata = ((SaveGameMetadataSerializer) formatter.Deserialize(stream)).metadata;
                    LastLoadedBuildNumber = metadata.buildNum;
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    stream.Close();
                    return LoadGameDataOld(fileName);
                }
                
                SaveData data = (SaveData) formatter.Deserialize(stream);
                
                StringCacher.instance = null;
                stream.Close();
                return data;
            }
            catch (System.Exception)
            {
                stream.Close();
                throw;
            }
        }
    }
}
