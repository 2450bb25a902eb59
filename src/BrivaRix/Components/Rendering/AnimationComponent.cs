/*
 * Tracks the named animation an entity plays and its current frame. Defaults to looping the
 * attacker walking animation from frame 0.
 */
namespace BrivaRix.Components.Rendering
{
    public struct AnimationComponent
    {
        public int CurrentAnimationFrame;
        public bool Loop;
        public NamedAnimation CurrentAnimation;

        public AnimationComponent()
        {
            this.CurrentAnimationFrame = 0;
            this.Loop = true;
            CurrentAnimation = NamedAnimation.AttackerWalking;
        }
    }
}
