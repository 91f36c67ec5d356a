using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// 资源管理：启动时分四帧加载四组资源（界面图集、配置表、通用资源、音频），
    /// 每组加载完回调一次 ResourcesInitCompleted；之后从缓存取用，没预加载的用到时再加载。
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        private static AssetManager _instance;
        public static AssetManager Instance
        {
            get
            {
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
        private readonly Dictionary<string, Sprite> _dictFishSprites = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, AudioClip> _dictAudios = new Dictionary<string, AudioClip>();
        private Sprite _shareThumb;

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
            JsonData jd = LoadConfig(name);
            if (jd == null)
            {
                LogUtils.LogError("config missing: " + name);
            }
            return jd;
        }

        /// <summary>
        /// 用服务器下载的表替换本地表
        /// </summary>
        public void UpdateConfig(string name, string content)
        {
            try
            {
                _dictConfigs[name] = JsonMapper.ToObject(content);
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
                TextAsset asset = Resources.Load<TextAsset>(ConstantUtils.ConfigJsonName + "/" + name);
                if (asset == null)
                {
                    return null;
                }
                jd = JsonMapper.ToObject(asset.text);
                _dictConfigs[name] = jd;
            }
            return jd;
        }
        #endregion

        #region 图片、音频
        /// <summary>
        /// 鱼的图片 Resources/fish/{name}（yu{n}_a / _b / _c）
        /// </summary>
        public Sprite GetFishByName(string name)
        {
            Sprite sprite;
            if (!_dictFishSprites.TryGetValue(name, out sprite))
            {
                sprite = Resources.Load<Sprite>(ConstantUtils.FishAtlasName + "/" + name);
                _dictFishSprites[name] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// 音频 Resources/Audio/{name}
        /// </summary>
        public AudioClip GetAudioByPath(string name)
        {
            AudioClip clip;
            if (!_dictAudios.TryGetValue(name, out clip))
            {
                clip = Resources.Load<AudioClip>(ConstantUtils.AudioJsonName + "/" + name);
                _dictAudios[name] = clip;
            }
            return clip;
        }

        /// <summary>
        /// 分享用的缩略图 Resources/CommonRes/share_thumb
        /// </summary>
        public Sprite GetShareThumb()
        {
            if (_shareThumb == null)
            {
                _shareThumb = Resources.Load<Sprite>(ConstantUtils.CommonJsonName + "/" + ShareThumbName);
            }
            return _shareThumb;
        }
        #endregion
    }
}
