/*
 * Shows the normal object only while UserInfoModel.IsInCheck is false.
 */
using UIGF;
using UnityEngine;

public class Head : MonoBehaviour
{
    [SerializeField]
    GameObject _objNormal;

    private void Start() {
        _objNormal.SetActive(!UserInfoModel.IsInCheck);
    }
}
