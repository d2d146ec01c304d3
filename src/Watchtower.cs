/*
 * A Tower whose shots play no fire sound; everything else is inherited.
 */
using UnityEngine;

public class Watchtower : Tower
{
    protected override void PlayFireSound()
    {
        
    }
}
