/*
 * Replaces a whole reel of symbols with a short show. When the model names a swap reel, the
 * running character jumps to the chosen symbol. On landing, five copies of the animal prefab for
 * that symbol's value spawn, drop to the ground and run off to the left. After the special symbol
 * animation, every symbol on the reel is then set to the replacement value. Awake subscribes to
 * the reel-stop and end-of-spin events and caches the model and runner; OnDestroy unsubscribes.
 * Once the model reports that respinning is done, the end-of-spin handler returns the runner to
 * normal speed.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CustomLockedReelSymbolSwapView : MonoBehaviour
{
    public AnimationCurve _landAnimalCurve;
    public AnimationCurve _flyingAnimalCurve;
    public float _xRangeAroundStart;
    public float _groundYPos;
    public float _offScreenX;
    public float _animalRunSpeed;
    public float _animTimeForFall;
    public float animationTimeForSwappedSymbol=0.5f;
    public CapsuleAnimalAnimation[] _animalsPerCapsule;

    [System.Serializable]
    public class CapsuleAnimalAnimation
    {
        public SymbolValue _symbolValue;
        public UnityEngine.GameObject _animalAnimation;
        public bool _isFlyingAnimal;
    }

    private CustomLockedReelSymbolSwap _model;
    private RunningAnimationController _runner;

    private void Awake()
    {
        _model = SlotMachine.instance._model.GetCustomMechanics<CustomLockedReelSymbolSwap>();
        _runner = RunningAnimationController.instance;
        SlotMachine.instance.OnReelsStopBlocking += OnReelsStopBlocking;
        SlotMachine.instance.OnEndOfSpinSequenceDone += OnEndOfSpinSequenceDone;
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnReelsStopBlocking -= OnReelsStopBlocking;
        SlotMachine.instance.OnEndOfSpinSequenceDone -= OnEndOfSpinSequenceDone;
    }

    private IEnumerator OnReelsStopBlocking()
    {
        // A swap reel of -1 means no swap this spin, and the coroutine then ends without any wait.
        if (_model._swapReel != -1)
        {
            ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(_model._swapReel, false);

            Camera symbolCamera = CameraLocator.instance._symbols;
            // The symbol at the model's swap index is cast to the 2D symbol type, because its
            // position and special animation are used below.
            ReelSymbol2D reelSymbol = (ReelSymbol2D)symbols[_model._swapSymbol];
            Vector3 symbolScreenPos = symbolCamera.WorldToScreenPoint(reelSymbol.GetPosition());

            GameObject animalPrefab = null;
            // The first entry whose symbol value matches wins; later entries with the same value
            // are ignored.
            for (int i = 0, n = _animalsPerCapsule.Length; i < n; i++)
            {
                if (_animalsPerCapsule[i]._symbolValue == reelSymbol._SymbolValue)
                {
                    animalPrefab = _animalsPerCapsule[i]._animalAnimation;
                    break;
                }
            }

            Camera cam3D = CameraLocator.instance._3DSceneAbove;
            // ScreenToWorldPoint reads z as distance from the camera, so setting it to the
            // runner's depth offset puts the jump target at the runner's own z.
            symbolScreenPos.z = _runner._runnerT.position.z - cam3D.transform.position.z;
            Vector3 target = cam3D.ScreenToWorldPoint(symbolScreenPos);

            // The speed increase is given the full jump time, out to the target and back.
            _runner.IncreaseSpeedLevel(_runner._jumpAnimTimeFromTarget + _runner._jumpAnimTimeToTarget);
            _runner.JumpAtTarget(target, () =>
            {
                // Every animal starts at the symbol's position; each picks its own random landing
                // x in AnimalFallFromReels.
                for (int i = 0; i < 5; i++)
                {
                    GameObject animal = GameObject.Instantiate(animalPrefab);
                    animal.transform.position = reelSymbol.GetPosition();
                    AnimalFallFromReels(animal.transform, _animTimeForFall);
                }
                StartCoroutine(SwapSymbolsCor(reelSymbol, symbols));
            });

            // The reel-stop sequence is held for a fixed 1 + animationTimeForSwappedSymbol
            // seconds, whether or not the jump callback has fired yet.
            yield return new WaitForSeconds(1 + animationTimeForSwappedSymbol);
        }

        
    }

    /// <summary>
    /// All symbols of the reel are cleared and set to the replacement, not only the one that played
    /// the animation.
    /// </summary>
    private IEnumerator SwapSymbolsCor(ReelSymbol2D reelSymbol, ReelSymbol[] symbols)
    {
        reelSymbol.PlaySpecialSymbolAnimation(animationTimeForSwappedSymbol);
        yield return new WaitForSeconds(animationTimeForSwappedSymbol);

        for (int i = 0, n = symbols.Length; i < n; i++)
        {
            symbols[i].ClearData();
            symbols[i].SetSpriteData(new SymbolSpriteData(_model._replacementSymbol, false));
        }
    }

    /// <summary>
    /// A tween drives t from 0 to 1 over time, x and z are lerped, and y = startY + |groundY -
    /// startY| * curve(t). Example: start y 3, ground -1 gives y = 3 + 4 * curve(t), so a curve
    /// ending at -1 lands exactly on the ground.
    /// </summary>
    private void AnimalFallFromReels(Transform animal, float time)
    {
        float xPos = animal.position.x + UnityEngine.Random.Range(-_xRangeAroundStart, _xRangeAroundStart);
        Vector3 finalPos = new Vector3(xPos, _groundYPos, animal.position.z);

        Vector3 currentPos = animal.position;

        // The getter always returns 0, so each tween runs from 0 to 1 no matter what state an
        // earlier one left.
        DOTween.To(() => 0f, (float t) =>
        {
            Vector3 pos = Vector3.Lerp(currentPos, finalPos, t);
            pos.y = currentPos.y + System.Math.Abs(finalPos.y - currentPos.y) * _landAnimalCurve.Evaluate(t);
            animal.position = pos;
        }, 1f, time).OnComplete(() => { StartCoroutine(AnimalRunOffScreenCor(animal)); });
    }

    /// <summary>
    /// Each frame moves the animal left by speed * deltaTime until x is at or below _offScreenX,
    /// then destroys it. An animal already past that x is destroyed on the first run.
    /// </summary>
    private IEnumerator AnimalRunOffScreenCor(Transform animal)
    {
        while (animal.position.x > _offScreenX)
        {
            animal.position = new Vector3(animal.position.x - _animalRunSpeed * Time.deltaTime, animal.position.y, animal.position.z);
            yield return null;
        }
        Destroy(animal.gameObject);
    }

    private void OnEndOfSpinSequenceDone()
    {
        if (_model._doneRespinning)
        {
            _runner.MoveAtNormalSpeed();
        }
    }
}
