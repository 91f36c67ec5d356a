/*
 * Settings form with music, sound and shock toggles, buttons that open the bind, tutorial, problem
 * and about sub-panels, and a logout button. Init binds the listeners, then loads the music and
 * sound states from AudioManager. Each toggle handler recolors its knob, slides it and updates its
 * label; the music and sound handlers also write the new value to AudioManager and save it.
 */
using UIGF;
using UnityEngine;
using DG.Tweening;
using TDFramework;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SetupUI : BaseUIForm
{
    [SerializeField]
    private RadioButton _rdMusic;

    [SerializeField]
    private Image _imgMusicTog;

    [SerializeField]
    private Text _txtMusic;


    [SerializeField]
    private RadioButton _rdSound;
    [SerializeField]
    private Image _imgSoundTog;
    [SerializeField]
    private Text _txtSound;




    [SerializeField]
    private RadioButton _rdShock;
    [SerializeField]
    private Image _imgShockTog;
    [SerializeField]
    private Text _txtShock;
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _trueColor = Color.white;
    [SerializeField]
    private GameObject _btnBind;

    [SerializeField]
    private GameObject _btnIntro;

    [SerializeField]
    private GameObject _btnProblem;

    [SerializeField]
    private GameObject _btnAbout;
    [SerializeField]
    private GameObject _btnExit;
    [SerializeField]
    private GameObject _objProblem;
    [SerializeField]
    private Text _txtVersion;
    [Header("各种界面")]
    [SerializeField]
    private SetupAboutPanel _panelAbout;
    [SerializeField]
    private SetupBindPanel _panelBind;
    [SerializeField]
    private SetupIntroPanel _panelIntro;
    [SerializeField]
    private SetupProPanel _panelProblem;
    public override void Init()
    {
        base.Init();

        BindListener();

        // Runs after BindListener, so any change event that isTrue raises reaches the handlers and
        // positions the knobs.
        _rdMusic.isTrue = AudioManager.Instance.IsMusicOn;
        _rdSound.isTrue = AudioManager.Instance.IsSoundOn;
        _txtVersion.text = StringUtils.Format("v{0}", "1.0.2");
    }

    private void BindListener()
    {
        _rdMusic.onValueChanged += ChangeMusicClick;

        _rdSound.onValueChanged += ChangeSoundClick;

        _rdShock.onValueChanged += ChangeShockClick;

        UGUIEventListener.Get(_btnBind).onClick = BindClick;

        UGUIEventListener.Get(_btnIntro).onClick = PlayClick;

        UGUIEventListener.Get(_btnProblem).onClick = ProblemClick;

        UGUIEventListener.Get(_btnAbout).onClick = AboutClick;

        UGUIEventListener.Get(_btnExit,true).onClick = ExitClick;

        // The problem entry is hidden while UserInfoModel.IsInCheck is true.
        _objProblem.SetActive(!UserInfoModel.IsInCheck);
    }

    private void ChangeMusicClick(bool isTrue)
    {
        _imgMusicTog.color = isTrue ? _trueColor : _normalColor;
        // The knob slides to x 38 when on and -38 when off, over 0.2 seconds.
        _imgMusicTog.transform.DOLocalMoveX(isTrue ? 38 : -38, 0.2f);
        _txtMusic.text = isTrue ? "开" : "关";
        AudioManager.Instance.IsMusicOn = isTrue;
        // Saves right after the change so the setting outlasts this session.
        AudioManager.Instance.SaveBGMPreferences();
    }

    private void ChangeSoundClick(bool isTrue)
    {
        _imgSoundTog.color = isTrue ? _trueColor : _normalColor;
        _imgSoundTog.transform.DOLocalMoveX(isTrue ? 38 : -38, 0.2f);
        _txtSound.text = isTrue ? "开" : "关";
        AudioManager.Instance.IsSoundOn = isTrue;
        AudioManager.Instance.SaveSFXPreferences();
    }

    private void ChangeShockClick(bool isTrue)
    {
        _imgShockTog.color = isTrue ? _trueColor : _normalColor;
        // Uses the same knob colors, positions and labels as the music and sound toggles.
        _imgShockTog.transform.DOLocalMoveX(isTrue ? 38 : -38, 0.2f);
        _txtShock.text = isTrue ? "开" : "关";
    }


    public override void Close()
    {
        base.Close();
    }

    private void BindClick(GameObject go)
    {
        _panelBind.Open();
    }

    //使用教程
    private void PlayClick(GameObject go)
    {
        _panelIntro.Open();

    }

    //常见问题
    private void ProblemClick(GameObject go)
    {
        _panelProblem.Open();
    }

    //关于
    private void AboutClick(GameObject go)
    {
        _panelAbout.Open();
    }

    //退出登录
    private void ExitClick(GameObject go)
    {
        // Logs out and clears the stay-logged-in flag before the start screen is created.
        UserInfoModel.Instance.ExitLogin();
        PlayerDataManager.StayLogin = false;
        // StartUI is loaded from Resources and placed under the main canvas directly, not through
        // UIManager.
        GameObject.Instantiate(Resources.Load<StartUI>("StartUI"), ApplicationController.Instance.MainCanvas.transform).LoadComplete();
        // Clears every PlayerPrefs key, not only the login data.
        PlayerPrefs.DeleteAll();
        UIManager.Instance.CloseAll();
        // Stops the heartbeat flag last, after every UI form is closed.
        ApplicationController.Instance.IsStartHeart = false;
    }

    /// <summary>
    /// Lets other code open the bind sub-panel directly, without a click on _btnBind.
    /// </summary>
    public void OpenBind()
    {
        _panelBind.Open();
    }
}
