/*
 * A serializable pair of floats holding a minValue and a maxValue.
 */
using System;

[Serializable]
public struct RangedFloat
{
    public float minValue;
    public float maxValue;
}
