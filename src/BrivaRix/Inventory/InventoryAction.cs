/*
 * An action the player can pick from the inventory: Trigger performs it at the player and cursor
 * positions, and OnPress runs while it is held. Default members give a shortcut that behaves like
 * Trigger, no sound, no trigger on release, no trajectory and an empty Initialize.
 */
namespace BrivaRix
{
    using BrivaRix.Components.Rendering;
    using BrivaRix.Inventory;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public interface InventoryAction
    {
        InventoryActionType Type();
        void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition);
        /// <summary>
        /// Unless an implementer supplies its own version, pressing the shortcut runs exactly the
        /// same code as Trigger.
        /// </summary>
        void TriggerShortcut(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
        {
            Trigger(gameTime, playerPosition, cursorPosition);
        }

        SoundEffectEnum? TriggerSound { get => null; }

        // This usually does nothing, but can be used for fun stuff, like drills.
        void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince);
        bool TriggerOnRelease()
        {
            return false;
        }

        bool ShowTrajectory()
        {
            return false;
        }

        Texture2D Sprite { get; }
        NamedMesh CursorMesh { get; set; }
        Color CursorColor { get; set; }
        Keys? Shortcut { get; set; }

        bool Available { get; }
        string Name();
        void Initialize()
        {

        }
    }
}
