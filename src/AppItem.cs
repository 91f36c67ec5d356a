/*
 * Fills one apprentice row with a shortened sender nickname, a formatted date and a count. The
 * full name, count and avatar URL are kept in fields.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

public class AppItem : MonoBehaviour
{

    [SerializeField] private Image _imgHead;
    [SerializeField] private Text _txtDia;
    [SerializeField] private Text _txtNick;
    [SerializeField] private Text _txtDate;

    private string _name;
    private float _count;
    private string _headUrl;
    public void Init(string name, double timestamp, float count, string uid, string avatar)
    {
        _name = name;
        _headUrl = avatar;
        _count = count;
        // The name is shortened only after the full value is stored in _name.
        name = MiscUtils.ReduceStringToLength(name, 12);
        _txtNick.text = StringUtils.Format("来自徒弟:{0}", name);
        _txtDate.text = DateUtils.GetDateTimeByTimeStamp(timestamp).ToString("yyyy/MM/dd   HH:mm:ss");
        _txtDia.text = StringUtils.Format("x{0}", count);
    }

}
