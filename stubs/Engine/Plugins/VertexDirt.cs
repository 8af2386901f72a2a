// Stand-in for the VertexDirt ambient-occlusion asset (VertexDirt, VDColorHandler): baking is a no-op.
using UnityEngine;

public static class VertexDirt
{
    public static void Dirt(Transform[] sels) { }
}

public class VDColorHandler : MonoBehaviour { }
