/*
 * Gathers condition blocks from a tree of containers into one flat array.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReelSpinConditionBlockContainer : MonoBehaviour
{
    public ReelSpinConditionBlock[] _conditionBlocks;
    public ReelSpinConditionBlockContainer[] _additionalContainers;

    /// <summary>
    /// Recurses into each additional container first, so nested blocks come before this container's
    /// own in the result. Both arrays must be non-null.
    /// </summary>
    public ReelSpinConditionBlock[] GetAllBlocks()
    {
        List<ReelSpinConditionBlock> blocks = new List<ReelSpinConditionBlock>();
        for (int i = 0; i < _additionalContainers.Length; i++)
        {
            blocks.AddRange(_additionalContainers[i].GetAllBlocks());
        }

        blocks.AddRange(_conditionBlocks);
        return blocks.ToArray();
    }
}
