/*
 * Runs a four-step tutorial overlay, moving a hand pointer to each step's target. TeachStart
 * enters step 0. Each StepXOver method advances only from its own step and only while the overlay
 * is active, so calls made out of order or after the overlay is gone do nothing. Steps 1 and 2
 * loop the hand between two points, and that tween is killed before moving on. Finishing step 3 or
 * pressing skip destroys the overlay.
 */
using UnityEngine;
using DG.Tweening;

public class Teaching : MonoBehaviour
{
    [SerializeField]
    private GameObject _objStepA;
    [SerializeField]
    private GameObject _objStepB;
    [SerializeField]
    private GameObject _objStepC;
    [SerializeField]
    private GameObject _objStepD;
    [SerializeField]
    private GameObject _btnSkip;
    [SerializeField]
    private RectTransform _traHand;
    [SerializeField]
    private GameObject _objClick;

    [SerializeField]
    private RectTransform _traA;
    [SerializeField]
    private RectTransform _traB1;
    [SerializeField]
    private RectTransform _traB2;
    [SerializeField]
    private RectTransform _traC1;
    [SerializeField]
    private RectTransform _traC2;
    [SerializeField]
    private RectTransform _traD;

    /// <summary>
    /// -1 before TeachStart. Values 0 to 3 are the shown steps, and 4 marks completion just before
    /// destruction.
    /// </summary>
    private int _curStep = -1;
    private void Start()
    {
        UGUIEventListener.Get(_btnSkip).onClick = (a) =>
        {
            // Stops any looping hand move before the overlay is destroyed.
            _traHand.DOKill();
            Destroy(gameObject);
        };
    }
    
    public void TeachStart()
    {
        _curStep = 0;
        StepA();
    }

    private void TeachStep()
    {
        switch (_curStep)
        {
            case 0:
                _objStepA.SetActive(true);
                _objClick.SetActive(true);
                _traHand.position = _traA.position;
                break;
            case 1:
                _objStepA.SetActive(false);
                _objStepB.SetActive(true);
                _objClick.SetActive(false);
                _traHand.position = _traB1.position;
                // Moves from B1 to B2 in 0.8 s and restarts from B1 on each loop, without end
                // until killed.
                _traHand.DOMove(_traB2.position, 0.8f).SetLoops(-1);
                break;
            case 2:
                _objStepB.SetActive(false);
                _objStepC.SetActive(true);
                _objClick.SetActive(false);
                _traHand.position = _traC1.position;
                _traHand.DOMove(_traC2.position, 0.8f).SetLoops(-1);
                break;
            case 3:
                _objStepC.SetActive(false);
                _objStepD.SetActive(true);
                _objClick.SetActive(true);
                _traHand.position = _traD.position;
                break;
        }
    }

    private void StepA()
    {
        TeachStep();
        _traHand.position = _traA.position;
    }

    public void StepAOver()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_curStep == 0)
        {
            _curStep = 1;
            TeachStep();
        }
    }

    /// <summary>
    /// Lets other code check whether step 1 is current. Returns false once the overlay is inactive.
    /// </summary>
    public bool IsInStepB()
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        if (_curStep == 1)
        {
            return true;
        }

        return false;
    }
    public void StepBOver()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_curStep == 1)
        {
            // The step 1 loop must be killed before step 2 sets a new position and starts its own
            // tween.
            _traHand.DOKill();
            _curStep = 2;
            TeachStep();
        }
    }

    public void StepCOver()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_curStep == 2)
        {
            _traHand.DOKill();
            _curStep = 3;
            TeachStep();
        }
    }

    public void StepDOver()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_curStep == 3)
        {
            _traHand.DOKill();
            _curStep = 4;
            Destroy(gameObject);
             
        }
    }
}
