/*
 * Holds a set of save values in public fields and gives the type value equality, but only over A,
 * B and C; the data_ fields take no part in Equals, GetHashCode or ToString.
 */
using System;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Blockhead
{
    public class Foo : IEquatable<Foo>
	{
        /// <summary>
        /// In-memory save data
        /// </summary>
        public int A, data_difficulty, data_height;
        public float B;
        public bool C, data_timer, data_sound, data_music, data_played;

		public override string ToString()
		{
			return String.Format("{0} {1} {2}", A, B, C);
		}

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a derived type never equals a Foo.
            if (obj.GetType() != typeof(Foo)) return false;
            return Equals((Foo) obj);
        }

        public bool Equals(Foo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.A == A && other.B == B && other.C.Equals(C);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three compared fields with multiplier 397 inside unchecked, so
                // overflow wraps instead of throwing. Equal objects hash alike because the hash
                // uses the same fields as Equals.
                int result = A;
                result = (result*397) ^ B.GetHashCode();
                result = (result*397) ^ C.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(Foo left, Foo right)
        {
            // Static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the Equals override above.
            return Equals(left, right);
        }

        public static bool operator !=(Foo left, Foo right)
        {
            return !Equals(left, right);
        }
	}
}
