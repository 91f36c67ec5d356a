/*
 * Keeps one cache of parsed JSON tables and one of Unity assets keyed by Resources path. Init's
 * coroutine fills both caches through the same loaders that later calls use, so a preloaded item
 * and one loaded on demand share a cache entry. Tables are looked up in memory, then in a file
 * saved by UpdateConfig, then in the packaged TextAsset, while assets go from memory to
 * Resources.Load. The group names serve as LoadGroup case labels and, except for the UI group, as
 * Resources folder names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Managers
{
    /// <summary>
    /// 资源管理：启动时分四帧加载四组资源（界面图集、配置表、通用资源、音频），
    /// 每组加载完回调一次 ResourcesInitCompleted；之后从缓存取用，没预加载的用到时再加载。
    /// 服务器下载的配置表保存在 persistentDataPath/Config，读表时先读它，再读包里的。
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        private static AssetManager _instance;
        public static AssetManager Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null, so a
                // destroyed instance is replaced by a new object on the next access.
                if (_instance == null)
                {
                    GameObject gameObject = new GameObject();
                    DontDestroyOnLoad(gameObject);
                    _instance = gameObject.AddComponent<AssetManager>();
                    gameObject.name = _instance.GetType().ToString();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 每组资源加载完成调用一次，共四次
        /// </summary>
        public Action ResourcesInitCompleted;

        private const string ShareThumbName = "share_thumb";

        //配置表，可被下载的新表替换
        private readonly Dictionary<string, JsonData> _dictConfigs = new Dictionary<string, JsonData>();
        //图片、音频，按 Resources 路径缓存
        private readonly Dictionary<string, Object> _dictAssets = new Dictionary<string, Object>();

        /// <summary>
        /// Groups are preloaded in this order, one per frame. Each entry must match a case in
        /// LoadGroup; an entry with no matching case loads nothing in its frame but still fires
        /// ResourcesInitCompleted.
        /// </summary>
        private static readonly string[] ResourceGroups =
        {
            ConstantUtils.UIJsonName, ConstantUtils.ConfigJsonName, ConstantUtils.CommonJsonName, ConstantUtils.AudioJsonName
        };

        private static readonly string[] ConfigNames =
        {
            ConstantUtils.ItemConfigName, ConstantUtils.DataUnitConfigName, ConstantUtils.FishConfigName,
            ConstantUtils.SignConfigName, ConstantUtils.TaskConfigName, ConstantUtils.MiningConfigName,
            ConstantUtils.EventConfigName, ConstantUtils.CertificateConfigName, ConstantUtils.CashConfigName,
            ConstantUtils.LotteryConfigName, ConstantUtils.ChestConfigName
        };

        private static readonly string[] AudioNames =
        {
            ConstantUtils.BackgroundMusicName, ConstantUtils.BtnSoundName, ConstantUtils.CoinSoundName,
            ConstantUtils.MergeSoundName, ConstantUtils.RecoverySoundName, ConstantUtils.SwimmingSoundName,
            ConstantUtils.UnlockSoundName
        };

        /// <summary>
        /// 从下一帧开始每帧加载一组
        /// </summary>
        public void Init()
        {
            StartCoroutine(LoadResourceGroups());
        }

        private IEnumerator LoadResourceGroups()
        {
            foreach (string group in ResourceGroups)
            {
                // Yielding before each group spreads the four loads over four frames, starting the
                // frame after Init, instead of blocking the frame that called Init.
                yield return null;
                LoadGroup(group);
                ResourcesInitCompleted?.Invoke();
            }
        }

        private void LoadGroup(string group)
        {
            switch (group)
            {
                case ConstantUtils.UIJsonName:
                    //鱼的图集：普通、锁定、游动三种
                    for (int level = 1; level <= ConstantUtils.MAXFISHLEVEL; level++)
                    {
                        // The return values are discarded because these calls only fill the asset
                        // cache, three sprites per level, giving 3 × MAXFISHLEVEL entries.
                        GetFishByName(StringUtils.Format(ConstantUtils.FishSNFormat_Normal, level));
                        GetFishByName(StringUtils.Format(ConstantUtils.FishSNFormat_Lock, level));
                        GetFishByName(StringUtils.Format(ConstantUtils.FishSNFormat_Run, level));
                    }
                    break;
                case ConstantUtils.ConfigJsonName:
                    foreach (string name in ConfigNames)
                    {
                        LoadConfig(name);
                    }
                    break;
                case ConstantUtils.CommonJsonName:
                    GetShareThumb();
                    break;
                case ConstantUtils.AudioJsonName:
                    foreach (string name in AudioNames)
                    {
                        GetAudioByPath(name);
                    }
                    break;
            }
        }

        #region 配置表
        /// <summary>
        /// 配置表 Resources/Config/{name}.json 的内容（Json 数组）
        /// </summary>
        public JsonData GetCommonJsonByPath(string name)
        {
            // A null result means that neither a saved file nor a packaged table exists. It is
            // logged and returned, so callers must check for null.
            JsonData jd = LoadConfig(name);
            if (jd == null)
            {
                LogUtils.LogError("config missing: " + name);
            }
            return jd;
        }

        /// <summary>
        /// 用服务器下载的表替换本地表，并保存下来供下次启动读取
        /// </summary>
        public void UpdateConfig(string name, string content)
        {
            try
            {
                // Parsing comes first, so content that is not valid JSON throws into the catch and
                // leaves both the cached table and the saved file unchanged.
                _dictConfigs[name] = JsonMapper.ToObject(content);
                // The raw text is written, so the next launch parses exactly what the server sent.
                // A failed write is logged inside CreateBytesFile and does not undo the in-memory
                // replacement.
                MiscUtils.CreateBytesFile(GetKeptConfigPath(name), Encoding.UTF8.GetBytes(content));
            }
            catch (Exception e)
            {
                LogUtils.LogError(StringUtils.Format("config {0} unreadable: {1}", name, e.Message));
            }
        }

        private JsonData LoadConfig(string name)
        {
            JsonData jd;
            if (!_dictConfigs.TryGetValue(name, out jd))
            {
                string keptPath = GetKeptConfigPath(name);
                // A saved download takes precedence over the packaged table of the same name.
                if (File.Exists(keptPath))
                {
                    jd = JsonMapper.ToObject(File.ReadAllText(keptPath));
                }
                else
                {
                    TextAsset asset = Resources.Load<TextAsset>(ConstantUtils.ConfigJsonName + "/" + name);
                    if (asset == null)
                    {
                        // Missing tables are not cached, so each later call searches disk and
                        // Resources again.
                        return null;
                    }
                    jd = JsonMapper.ToObject(asset.text);
                }
                _dictConfigs[name] = jd;
            }
            return jd;
        }

        /// <summary>
        /// 下载的表保存在 persistentDataPath/Config/{name}.json
        /// </summary>
        private static string GetKeptConfigPath(string name)
        {
            // For the name "Fish" this gives persistentDataPath/<ConfigJsonName>/Fish.json.
            // ConfigJsonName is also the Resources folder the packaged tables come from.
            return Path.Combine(Application.persistentDataPath, ConstantUtils.ConfigJsonName, name + ".json");
        }
        #endregion

        #region 图片、音频
        /// <summary>
        /// 鱼的图片 Resources/fish/{name}（yu{n}_a / _b / _c）
        /// </summary>
        public Sprite GetFishByName(string name)
        {
            return LoadAsset<Sprite>(ConstantUtils.FishAtlasName + "/" + name);
        }

        /// <summary>
        /// 音频 Resources/Audio/{name}
        /// </summary>
        public AudioClip GetAudioByPath(string name)
        {
            return LoadAsset<AudioClip>(ConstantUtils.AudioJsonName + "/" + name);
        }

        /// <summary>
        /// 分享用的缩略图 Resources/CommonRes/share_thumb
        /// </summary>
        public Sprite GetShareThumb()
        {
            return LoadAsset<Sprite>(ConstantUtils.CommonJsonName + "/" + ShareThumbName);
        }

        /// <summary>
        /// 先从缓存取，没有再从 Resources 加载
        /// </summary>
        private T LoadAsset<T>(string path) where T : Object
        {
            Object asset;
            // The key is the full Resources path, so a sprite and a clip with the same file name
            // in different folders stay separate entries.
            if (!_dictAssets.TryGetValue(path, out asset))
            {
                asset = Resources.Load<T>(path);
                // A null result is stored too, so an asset that failed to load keeps returning
                // null without another Resources.Load call.
                _dictAssets[path] = asset;
            }
            return (T)asset;
        }
        #endregion
    }
}
