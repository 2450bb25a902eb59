namespace BrivaRix.Components.Rendering
{
    /// <summary>
    /// This class provides the ability for an object to swtich its mesh when it dies
    /// </summary>
    public struct AliveDeadMesh
    {
        public NamedMesh Alive;
        public NamedMesh Dead;

        /// <summary>
        /// Dead defaults to NamedMesh.None unless it is set after construction.
        /// </summary>
        public AliveDeadMesh()
        {
            Alive = NamedMesh.Attacker;
            Dead = NamedMesh.None;
        }
    }
}
