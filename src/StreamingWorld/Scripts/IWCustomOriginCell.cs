/*
 * Cell whose Origin is the transform assigned to CellOrigin, overriding the base Origin.
 */
using UnityEngine;

public class IWCustomOriginCell : IWCell
{
    public Transform CellOrigin;

    protected override Transform Origin
    {
        get
        {
            return CellOrigin;
        }
    }
}
