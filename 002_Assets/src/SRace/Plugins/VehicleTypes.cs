/*
 * Enumerates a vehicle's four wheel positions: front and back, right and left.
 */
using UnityEngine;


namespace VehicleTypes
{
    public enum Wheel
    {
        FR,
        FL,
        BR,
        BL,
        Invalid = 0
    }
}
