/*
 * Keeps a shared random generator and a small hash set of class references. The set puts each item
 * in a fixed power-of-two array of buckets and chains items that share a bucket. Add and Member
 * walk the chain the hash picks, and enumeration goes through the buckets in index order and
 * through each chain from front to back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NorroFen
{
	public class SvRandom
	{
		public static System.Random random;
		/// <summary>
		/// random stays null until this runs, and each call replaces it with a newly seeded
		/// generator.
		/// </summary>
		public static void InitRamdomSeed()
		{
			random = new Random();
		}
	}
	public class HashSet<T> : System.Collections.Generic.IEnumerable<T>,
		System.Collections.IEnumerable where T : class {
			private class Link {
				internal int hash;
				internal T t;
				internal Link next;
			}
			private Link[] hashArray;
			public HashSet() : this(256) {}
			public HashSet(int cap) {
				// A power of two has a single bit set, so cap&(cap-1) is zero only then. That
				// makes the bucket index a simple mask: a capacity of 256 masks with 255, so hash
				// 0x1234 lands in bucket 0x34.
				if (cap <= 0 || (cap&(cap-1)) != 0) {
					throw new ArgumentException("Capacity must be a power of two");
				}
				hashArray = new Link[cap];
			}
			public void Clear() {
				hashArray = new Link[256];
			}
			public bool Member(T t) {
				int hc = t.GetHashCode();
				int i = hc & (hashArray.Length-1);
				for (Link l = hashArray[i]; l != null; l = l.next) {
					// Items match on stored hash and on reference identity, because == on a
					// class-constrained T compares references.
					if (l.hash == hc && l.t == t) {
						return true;
					}
				}
				return false;
			}
			public bool Add(T t) {
				int hc = t.GetHashCode();
				int i = hc & (hashArray.Length-1);
				return MaybeInsert(ref hashArray[i], hc, t);
			}
			/// <summary>
			/// Recurses to the empty tail of the chain and appends there; it returns false,
			/// inserting nothing, if the same reference is already in the chain.
			/// </summary>
			private static bool MaybeInsert(ref Link l, int hc, T t) {
				if (l == null) {
					l = new Link();
					l.hash = hc;
					l.t = t;
					return true;
				}
				if (l.hash == hc && l.t == t) {
					return false;
				}
				return MaybeInsert(ref l.next, hc, t);
			}
			private struct ValueEnumerator :
				System.Collections.Generic.IEnumerator<T>,
				IDisposable, System.Collections.IEnumerator {
					private Link[] ar;
					private int n;
					private Link l;
					internal ValueEnumerator(Link[] a) {
						ar = a;
						n = 0;
						l = null;
					}
					public T Current {
						get { return l.t; }
					}
					public void Dispose() {}
					object System.Collections.IEnumerator.Current {
						get { return l.t; }
					}
					/// <summary>
					/// Steps along the current chain first, then skips empty buckets; n is the next
					/// bucket to read.
					/// </summary>
					public bool MoveNext() {
						if (l != null) { l = l.next; }
						while (l == null && n < ar.Length) {
							l = ar[n];
							n++;
						}
						return (l != null);
					}
					public void Reset() { l = null; n = 0; }
				}
			public System.Collections.Generic.IEnumerator<T> GetEnumerator() {
				return new ValueEnumerator(hashArray);
			}
			System.Collections.IEnumerator
				System.Collections.IEnumerable.GetEnumerator() {
					return new ValueEnumerator(hashArray);
				}
		}
}
