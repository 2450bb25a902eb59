using Arch.Core;

namespace BrivaRix.Components
{
    /// <summary>
    /// Used by Transforms to inherit translations from a parent object
    /// </summary>
    public struct Parent
    {
        public Entity ParentEntity;
        public bool InheritRotation;

        public Parent(Entity parent)
        {
            // Rotation inheritance defaults to on.
            InheritRotation = true;
            ParentEntity = parent;
        }
    }
}
