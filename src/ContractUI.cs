/*
 * Shows either the contract panel or the privacy panel. SetProperties activates the one matching
 * ShowContract or ShowPrivacy, and any other value hides both.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using LitJson;
using Managers;
using UnityEngine.Networking;
using UnityEngine.Events;

public class ContractUI : UIGF.BaseUIForm
{
    [SerializeField] private GameObject _objPanelPrivacy = null;
    [SerializeField] private GameObject _objPanelContract = null;
    public const int ShowContract = 0;
    public const int ShowPrivacy = 1;

    public void SetProperties(int way)
    {
        _objPanelContract.SetActive(way == ShowContract);
        _objPanelPrivacy.SetActive(way == ShowPrivacy);
    }
}
