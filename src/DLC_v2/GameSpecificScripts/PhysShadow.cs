/*
 * Declares an empty class with no fields or methods.
 */
using UnityEngine;
using MirevexPhysics;

public class PhysShadow
{
}
