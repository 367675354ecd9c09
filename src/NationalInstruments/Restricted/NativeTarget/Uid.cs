using System;
using System.Diagnostics;

namespace NationalInstruments.Restricted.NativeTarget
{
   /// <summary>
   /// A Uid represents a famous Uid, universally unique Uid, which are
   /// only as unique as their creators are diligent about guaranteeing that they are unique.
   /// </summary>
   [DebuggerDisplay("Uid = {_uid}")]
   public struct Uid : IEquatable<Uid>
   {
      /// <summary>
      /// Only non-negative values are accepted, and a negative value raises
      /// ArgumentOutOfRangeException naming "uid". default(Uid) skips this constructor and holds 0,
      /// so it equals new Uid(0).
      /// </summary>
      internal Uid(int uid)
      {
         NationalInstruments.Verifier.Verify(uid, uid >= 0, (string paramName) => { throw new System.ArgumentOutOfRangeException(paramName); }, "uid");
         _uid = uid;
      }

      internal int Value
      {
         get { return _uid; }
      }

      /// <summary>
      /// Gets a hashcode for this Uid.
      /// </summary>
      /// <returns>A hashcode for this Uid.</returns>
      public override int GetHashCode()
      {
         // The raw value serves as the hash, which keeps hashing consistent with Equals, since
         // Equals compares Value alone.
         return _uid;
      }

      /// <summary>
      /// Compares this Uid to another object.
      /// </summary>
      /// <param name="obj">Object to compare to.</param>
      /// <returns>True if "obj" is a Uid and equal to this object.</returns>
      public override bool Equals(object obj)
      {
         if (!(obj is Uid))
         {
            return false;
         }
         return Equals((Uid)obj);
      }

      /// <summary>
      /// Compares this Uid to another Uid.
      /// </summary>
      /// <param name="other">Uid to compare to.</param>
      /// <returns>True if the Uids are equal.</returns>
      public bool Equals(Uid other)
      {
         return Value == other.Value;
      }

      /// <summary>
      /// Checks if two Uids are equal.
      /// </summary>
      /// <param name="uid1">Uid to compare.</param>
      /// <param name="uid2">Uid to compare.</param>
      /// <returns>True if the Uids are equal.</returns>
      public static bool operator ==(Uid uid1, Uid uid2)
      {
         return uid1.Equals(uid2);
      }

      /// <summary>
      /// Checks if two Uids are unequal.
      /// </summary>
      /// <param name="uid1">Uid to compare.</param>
      /// <param name="uid2">Uid to compare.</param>
      /// <returns>True if the Uids are not equal.</returns>
      public static bool operator !=(Uid uid1, Uid uid2)
      {
         return !uid1.Equals(uid2);
      }

      readonly int _uid;
   }
}
