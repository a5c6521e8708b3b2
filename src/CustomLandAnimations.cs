/*
 * Filters and adjusts symbol landing animations when the object also carries a
 * SymbolLandAnimationContainer, through two callbacks on the SymbolLandAnimation singleton. The
 * filter suppresses landings of the free-spins symbol unless free spins triggered, the cell is
 * part of the trigger and it sits at tall position 0. Each created masked animation takes the mask
 * id of the tall symbol it lands on.
 */
using UnityEngine;

public class CustomLandAnimations : MonoBehaviour
{
    private SlotMachine _slotMachine;
    private bool _hasSymbolLandAnimations;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;

        // The flag is recorded so OnDestroy unsubscribes only when Awake subscribed.
        _hasSymbolLandAnimations = GetComponent<SymbolLandAnimationContainer>() != null;

        if(_hasSymbolLandAnimations)
        {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol += ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated += OnAnimationCreated;
        }
    }

    private void OnDestroy()
    {
        if (_hasSymbolLandAnimations)
        {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol -= ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated -= OnAnimationCreated;
        }
    }
    
    private bool ShouldPlayAnimationForSymbol(int reelId, int col)
    {
        CustomSymbolFreeSpins freeSpins = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();

        // Without the free-spins mechanic, every symbol plays its landing animation.
        if(freeSpins == null)
        {
            return true;
        }
        else
        {
            ReelSymbol sym = ReelManagerView.instance.GetSymbols(reelId)[col];
            if(sym._SymbolValue == freeSpins._symbol)
            {
                // Example: a free-spins symbol at reel 2, row 1 animates only if free spins
                // triggered, the mechanic lists that cell and its _TallPos is 0; otherwise it
                // stays silent.
                if(freeSpins._triggered && freeSpins.ContainsSymbol(reelId, col) && sym._TallPos == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

    }

    private void OnAnimationCreated(SymbolLandAnimator anim, ReelSymbol sym)
    {
        MaskedAnimation mask = anim.GetComponent<MaskedAnimation>();

        // Only masked animations landing on a tall symbol borrow its mask id; others keep their
        // own.
        if(mask != null && sym._AttachedTallSymbol != null)
        {
            var symAnim = sym._AttachedTallSymbol.GetComponentInChildren<SymbolAnimation>();
            if(symAnim != null)
            {
                mask.SetMaskId(symAnim._maskId);
            }
        }
    }
}
