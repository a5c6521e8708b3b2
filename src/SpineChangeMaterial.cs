using UnityEngine;

// This script allows the dumb Spine Editor Widget to choose what Material to set on the MeshRenderer of this object at runtime
// Believe it or not, the default Spine Editor Widget rendering system (VictoryBLAH.prefab) overwrites your own settings when in play. So, no, this script does NOT have anything to do with VictoryMaterialStamper.prefab.
// Why? Dammit if I know? I spent way too long trying to understand this thing too.
//Only does it if the object has a MeshRenderer to stay safe
public class SpineChangeMaterial : MonoBehaviour
{
	public Material _newMaterial;
	public Material[] _newMaterials;

	/// <summary>
	/// Runs every LateUpdate so the chosen material is reapplied after other settings overwrite it.
	/// _newMaterial takes priority over _newMaterials.
	/// </summary>
	void LateUpdate()
	{
		var mr = GetComponent<MeshRenderer>();

		if (_newMaterial != null)
		{
			mr.sharedMaterial = _newMaterial;
		}
		else
		{
			var materials = mr.sharedMaterials;

			// Only the first _newMaterials.Length slots are replaced. Extra renderer slots keep
			// their material, and extra entries are ignored.
			for (int k = 0, i = materials.Length; k < i; k++)
			{
				if (k < _newMaterials.Length)
					materials[k] = _newMaterials[k];
			}

			// sharedMaterials returns an array copy, so it must be assigned back.
			mr.sharedMaterials = materials;
		}
	}
}
