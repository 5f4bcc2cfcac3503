/*
 * Enumerates serializable action kinds: undefined, then shifts and rotations named for X, Y and Z.
 */
namespace obdera.spm.db
{
    using System;

    [Serializable]
    public enum spmMSaction
    {
        undefined,
        shiftX,
        shiftY,
        shiftZ,
        rotateX,
        rotateY,
        rotateZ
    }
}
