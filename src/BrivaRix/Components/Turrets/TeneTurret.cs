/*
 * Keeps a time-ordered queue of planned turret angle snapshots. TryAddPlannedMovement accepts a
 * snapshot only if the turret could rotate, within the configured radians per second, between it
 * and the current angle and between it and every queued snapshot; it then inserts the snapshot in
 * time order. Prune drops entries that are in the past, and TargetAngle reads the earliest
 * remaining entry.
 */
using BrivaRix.Components.Time;

namespace BrivaRix.Components.Turrets
{
    public struct TeneTurretState
    {
        public List<TurretSnapshot> PlannedMovements;

        public TeneTurretState()
        {
            PlannedMovements = new List<TurretSnapshot>();
        }

        public bool TryAddPlannedMovement(float currentTime, TurretState state, DefensiveStructureConfiguration stats, TurretSnapshot snap)
        {
            var currentSnapshot = new TurretSnapshot()
            {
                Time = currentTime,
                Angle = state.Rotation
            };

            // Rejects the snapshot if the turret cannot turn from its present rotation to the
            // requested angle in the time available.
            if (!currentSnapshot.CompatibleWith(stats, snap))
            {
                return false;
            }

            // Attempt to add planned movement to our queue
            int insertionPoint = 0;
            // Every queued entry is checked, not only the neighbours of the new snapshot, so one
            // incompatible entry anywhere rejects it. insertionPoint ends just after the last
            // entry whose time is at or before snap.Time, so entries with equal times keep their
            // arrival order.
            for (int i = 0; i < PlannedMovements.Count; i++)
            {
                var elem = PlannedMovements[i];


                if (snap.Time >= elem.Time)
                {
                    insertionPoint = i + 1;
                }

                if (!elem.CompatibleWith(stats, snap))
                {
                    return false;
                }
            }

            // Add the snapshot to the queue
            PlannedMovements.Insert(insertionPoint, snap);
            return true;
        } // TryAddPlannedMovement

        // Removes the planned movements that lie in the past
        public void Prune(float currentTime)
        {
            // Relies on the list being sorted by time, which the insertion order keeps. With times
            // 1, 2 and 5 and a currentTime of 3, prunePoint becomes 2 and the first two entries
            // are removed.
            int prunePoint = 0;
            for (int i = 0; i < PlannedMovements.Count; i++)
            {
                if (PlannedMovements[i].Time < currentTime)
                {
                    prunePoint = i + 1;
                }
            }

            if (prunePoint > 0)
                PlannedMovements.RemoveRange(0, prunePoint);
        }

        /// <summary>
        /// Returns the earliest queued angle, or defaultValue when the queue is empty. Entries
        /// already in the past count unless Prune has run.
        /// </summary>
        public float TargetAngle(float defaultValue)
        {
            if (PlannedMovements.Count > 0)
            {
                return PlannedMovements[0].Angle;
            }

            return defaultValue;
        }
    }

    public struct TurretSnapshot
    {
        public float Time;
        public float Angle;

        public bool CompatibleWith(DefensiveStructureConfiguration stats, TurretSnapshot other)
        {
            // A time gap below 0.0001 counts as incompatible, so two snapshots at the same time
            // are never both accepted, even when their angles are equal.
            var dt = System.MathF.Abs(Time - other.Time);

            // Avoid division by zero
            if (dt < 0.0001f)
                return false;

            float deltaAngle = System.MathF.Abs(other.Angle - Angle);

            // Angle wrapping
            while (deltaAngle > System.MathF.PI)
            {
                deltaAngle -= 2 * System.MathF.PI;
            }

            deltaAngle = System.MathF.Abs(deltaAngle);

            // Rejects when the needed angular speed exceeds RadPerSecond; for example, 0.5 rad
            // over 0.25 s needs 2 rad/s.
            if (deltaAngle / dt > stats.RadPerSecond)
            {
                return false;
            }

            return true;
        }
    }
}
