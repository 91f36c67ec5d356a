/*
 * Switches an arrow between a normal look and a placement look, and records which one is shown in
 * isInPlace.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainUIArrow : MonoBehaviour
{
    [SerializeField]
    private RawImage _normalImage;
    [SerializeField]
    private RawImage _placeImage;
    public bool isInPlace;

    public void SetStat(bool isPlacement)
    {
        isInPlace = isPlacement;
        _normalImage.enabled = (!isPlacement);
        _placeImage.gameObject.SetActive(isPlacement);
    }
}
