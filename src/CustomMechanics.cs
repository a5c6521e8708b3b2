/*
 * Base for slot mechanics: Init(Brain) stores the brain that backs _model, then calls the
 * overridable Init. The other hooks do nothing, and the reward string is empty by default.
 */
using UnityEngine;

public class CustomMechanics : MonoBehaviour {
  public int executionOrder;
  [Multiline]
  public string devNotes = string.Empty;

  protected SlotMachineModel _model { get { return _brain._slotMachineModel; } }
  protected Brain _brain { get; private set; }

  public void Init(Brain brain) {
    _brain = brain;
    Init();
  }

  protected virtual void Init() { }
  public virtual void LateInit() { }
  public virtual void Unload() { }
  public virtual string RewardLiteral() { return string.Empty; }
}
