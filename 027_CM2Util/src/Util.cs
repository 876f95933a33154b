/*
 * Groups ID-numbered members into clusters and merges clusters. Each Member holds a reference to
 * its Cluster, and each Cluster is a set of its Members; the Member.Cluster setter keeps both
 * sides in step by removing the member from its old set and adding it to the new one. Merging
 * moves every member of one cluster into another and leaves the source empty.
 * ClusterExtension.D2Cluster turns a cluster collection into a map from cluster ID to member IDs.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CM2Util
{
    public sealed class Cluster : HashSet<Member>, IEquatable<Cluster>, IEqualityComparer<Cluster>
    {
        public const int UNASSIGNED = -1;
        public int ID { get; private set; } = UNASSIGNED;

        /// <summary>
        /// Assigning each given member through its Cluster setter also removes it from whatever
        /// cluster held it before.
        /// </summary>
        public Cluster(int id, IEnumerable<Member> ms = null, Member pivot = null)
        {
            ID = id;
            if (ms != null)
            {
                foreach (var m in ms)
                    m.Cluster = this;
            }
            Pivot = pivot;
        }

        public Member Pivot { get; private set; }


        /// <summary>
        /// Clusters compare and hash by ID alone, so two clusters with equal IDs count as equal
        /// whatever their members.
        /// </summary>
        public override bool Equals(object obj) { return Equals(obj as Cluster); }

        public bool Equals(Cluster other)
        {
            if (other == null)
                return false;
            return ID == other.ID;
        }

        public bool Equals(Cluster x, Cluster y) { return x != null && x.Equals(y); }

        public override int GetHashCode() { return ID.GetHashCode(); }

        public int GetHashCode(Cluster obj)
        {
            if (obj == null)
                return UNASSIGNED;
            return obj.GetHashCode();
        }

        public bool Merge(Cluster other)
        {
            if (other == null)
                return false;

            // The snapshot is needed because each assignment removes the member from other, which
            // would otherwise change the set while it is being enumerated.
            foreach (var member in other.ToArray())
                member.Cluster = this;
            return true;
        }

        public static bool Merge(Cluster c1, Cluster c2)
        {
            if (c1 == null || c2 == null)
                return false;
            // This is a reference check, because Cluster does not overload ==.
            if (c1 == c2)
                return false;

            // At most one pivot per merged cluster is kept: two pivot clusters are never merged,
            // and a pivot cluster always absorbs the other one.
            if (c1.Pivot != null && c2.Pivot != null)
                return false;

            if (c1.Pivot != null)
                return c1.Merge(c2);

            if (c2.Pivot != null)
                return c2.Merge(c1);

            // Without pivots, the larger cluster absorbs the smaller; for example, sizes 3 and 5
            // merge into c2, and a tie also merges into c2.
            if (c1.Count <= c2.Count)
                return c2.Merge(c1);

            return c1.Merge(c2);
        }
    }



    public static class ClusterExtension
    {
        public static bool D2Cluster(this IEnumerable<Cluster> cs, out EntityOperators.Map.KeyedHashset<int, int> d2cl)
        {
            d2cl = null;

            if (cs == null || !cs.Any())
                return false;

            d2cl = new EntityOperators.Map.KeyedHashset<int, int>();
            foreach (var c in cs)
            {
                // Null clusters are skipped, but empty clusters are still added with an empty
                // member set, so the result is false only when no cluster is non-null.
                if (c != null)
                    d2cl.Add(c.ID, new HashSet<int>(c.Select(m => m.ID)));
            }

            return d2cl.Count > 0;
        }
    }


    public sealed class Member : IEquatable<Member>, IEqualityComparer<Member>
    {
        public const int UNASSIGNED = -1;
        public int ID { get; private set; } = UNASSIGNED;

        public Member(int id, bool is_pivot = false)
        {
            ID = id;
            // Each new member starts alone in its own cluster, which takes the member's ID and has
            // the member as pivot when is_pivot is set.
            Cluster = new Cluster(id, pivot: is_pivot ? this : null);
        }

        private Cluster _cluster;
        public Cluster Cluster
        {
            get { return _cluster; }
            set
            {
                // The guard stops a reassignment to the same cluster from removing and re-adding
                // the member; set removal matches by member ID.
                if (_cluster != value)
                {
                    _cluster?.Remove(this);
                    _cluster = value;
                    _cluster?.Add(this);
                }
            }
        }

        public override bool Equals(object obj) { return Equals(obj as Member); }

        public bool Equals(Member other)
        {
            if (other == null)
                return false;
            return ID == other.ID;
        }

        public bool Equals(Member x, Member y) { return x != null && x.Equals(y); }

        public override int GetHashCode() { return ID.GetHashCode(); }

        public int GetHashCode(Member obj)
        {
            if (obj == null)
                return UNASSIGNED;
            return obj.GetHashCode();
        }
    }
}
