/*
 * Contract for a stacker crane that is told to move from a start position to a destination
 * position.
 */
using UnityEngine;
using Unity.Behavior;
using NaughtyAttributes;
using Unity.Netcode;
using Unity.Collections;

namespace dalnebex
{
    public interface IStackerCraneInterface
    {
        void DriveTo(float xPos, float yPos, float zPos, float xPosDest, float yPosDest, float zPosDest);
    }
}
