/*
 * Plain data for one withdrawal option, read from the Cash config.
 */
using UnityEngine;

public class CashModel
{
    public int Id;
    public int Diamond;
    public int Cash;
    public int Gift;
    public int NewComer;
    public int Days;
    public bool isCashLimit;
}
