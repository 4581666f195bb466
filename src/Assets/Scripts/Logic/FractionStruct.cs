using UnityEngine;

namespace Puzzle.Scripts.Logic
{
    /// <summary>A fractional number represented by integers for the numerator and denominator.</summary>
    public struct Fraction
    {
        /// <summary>The numerator of the fractional number.</summary>
        public int Numerator;

        /// <summary>The denominator of the fractional number; at least 1.</summary>
        public readonly int Denominator;

        /// <summary>
        /// Constructor of Fraction
        /// </summary>
        /// <param name="denominator">denominator / nenner; number for which the result will be determined by the numerator</param>
        public Fraction (int denominator)
        {
            Numerator = 0;
            Denominator = denominator;
            // A denominator below 1, negative ones included, is replaced by 1, so Float and Mod
            // never divide by zero. For example, new Fraction(-4) behaves as n/1.
            if (Denominator < 1)
            {
                Denominator = 1;
                Debug.LogWarning("denominator was smaller than 1; changed to 1");
            }
        }

        /// <summary>
        /// Constructor of Fraction
        /// </summary>
        /// <param name="numerator">nominimator / zähler; number to be divided by the denominator</param>
        /// <param name="denominator">denominator / nenner; number for which the result will be determined by the numerator</param>
        public Fraction (int numerator, int denominator)
        {
            // The numerator may be negative. Integer floors and Mod keeps the numerator's sign:
            // for -1/2, Float is -0.5, Integer is -1 and Mod is -1.
            Numerator = numerator;
            Denominator = denominator;
            // Same clamp as the single-argument constructor. new Fraction(3, -2) becomes 3/1, not
            // -1.5.
            if (Denominator < 1)
            {
                Denominator = 1;
                Debug.LogWarning("denominator was smaller than 1; changed to 1");
            }
        }

        /// <summary>Numerator divided by Denominator</summary>
        public float Float { get { return Numerator / (float)Denominator; } }

        /// <summary>Numerator divided by Denominator; floored</summary>
        public int Integer { get { return Mathf.FloorToInt(Float); } }

        /// <summary>Numerator divided by Denominator; remainder</summary>
        public int Mod { get { return Numerator % Denominator; } }
    }
}
