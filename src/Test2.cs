/*
 * Provides two button handlers that ask CJAdManager to load and to show a native express feed ad,
 * plus a helper that spells an integer in Chinese numerals and logs the result.
 */
using UnityEngine;

public class Test2 : MonoBehaviour
{
    public Transform CanvasTra;
    public UnityEngine.UI.Image img;
    void Start()
    {
     
    }
    public void LoadClick()
    {
        CJAdManager.Instance.LoadNativeExpress(ExpScene.Normal);
    }
    public void ShowClick()
    {
        CJAdManager.Instance.ShowExpressFeedAd();
    }
    /// <summary>
    /// Builds the numeral text in reverse, digit by digit from the ones place, and then flips it.
    /// Tracing 105: the ones step adds 五 and, because the tens digit is 0, marks a pending zero.
    /// The tens step counts that zero. The hundreds step adds 零, then cfloor[2] 百, then 一.
    /// Reversing 五零百一 gives 一百零五.
    /// </summary>
    string NumToString(int num)
    {
        string cfloor = "零十百千万";
        string zfloor = "零一二三四五六七八九十";
        char[] numchars = num.ToString().ToCharArray();
        int zeroindex = 0;
        bool havezero = false;
        bool haveindex = false;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Digits are walked from the ones place upward, and the finished text is reversed after
        // the loop.
        for (int i = numchars.Length - 1; i >= 0; i--)
        {
            if (numchars[i] == '0')
            {
                havezero = true;
                // zeroindex keeps counting across the walk, so the unit written after a run of
                // zeros is picked from cfloor at that count.
                zeroindex++;
            }
            else
            {
                if (havezero)
                {
                    if (haveindex)
                    {
                        sb.Append(cfloor[0]);
                        haveindex = false;
                    }
                    sb.Append(cfloor[zeroindex]);
                }
                sb.Append(zfloor[int.Parse(numchars[i].ToString())]);
                if (i != 0)
                {
                    if (numchars[i - 1] != '0')
                    {
                        // Appends the unit of the next higher digit before that digit is written,
                        // because the text is reversed later. For 25, the ones step adds 五 then 十
                        // and the tens step adds 二, giving 二十五.
                        sb.Append(cfloor[numchars.Length - i]);
                    }
                    else
                    {
                        // A zero above this digit gets no unit now. It is counted instead, and
                        // haveindex makes the next non-zero digit write 零 first.
                        zeroindex++;
                        haveindex = true;
                    }
                }
                if (havezero) { havezero = false; }
            }
        }
        char[] x = sb.ToString().ToCharArray();
        System.Array.Reverse(x);
        string str = new string(x);
        // A leading 一十 becomes 十, so 15 reads 十五 rather than 一十五.
        if (str.StartsWith("一十"))
        {
            str = str.Replace("一十", "十");
        }
        // For 0 the loop appends nothing, so the result is set to 零 directly.
        if (num == 0)
        {
            str = "零";
        }
        Debug.LogError(str);
        return str;
    }


}
