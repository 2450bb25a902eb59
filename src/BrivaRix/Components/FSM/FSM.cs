namespace BrivaRix.Components.FSM
{
    /// <summary>
    /// The FSM component is used to track the FSM state of an entity
    /// </summary>
    public struct FSM
    {
        /// <summary>
        /// The enum value of the current state, so the game knows where the Entity is in the FSM
        /// </summary>
        public FSMStateEnum CurrentState;

        /// <summary>
        /// A boolean flag used when the state needs to change
        /// </summary>
        public bool ChangeState;

        /// <summary>
        /// Something to store the next state into when changing state
        /// </summary>
        public FSMStateEnum NewState;

        /// <summary>
        /// Time the entity has been in the current state for
        /// </summary>
        public int CurrentStateTimeInMs;

        /// <summary>
        /// default(FSM) skips this constructor, leaving CurrentState at the FSMStateEnum member
        /// with value 0, which need not be Init.
        /// </summary>
        public FSM()
        {
            CurrentState = FSMStateEnum.Init;
            // NewState starts as None with ChangeState false, so no change is pending.
            NewState = FSMStateEnum.None;
            ChangeState = false;
            CurrentStateTimeInMs = 0;
        }
    }
}
