namespace AlleLio.Cryptography.SmartCard.PcSc {
  /// <summary>
  /// Status information of a smartcard reader.
  /// </summary>
  /// <remarks>
  /// The <see cref="SCStateInfo"/> struct contains a status information from a smartcard reader.
  /// </remarks>
  public struct SCStateInfo  {
#region Public structure fields
    /// <summary>
    /// The name of the reader which is represented by this structure.
    /// </summary>
    public string ReaderName;

    /// <summary>
    /// The current state observed by the application for the reader.
    /// </summary>
    public SCStates CurrentState;

    /// <summary>
    /// The new state which was recognized by the resource manager while waiting for a state change.
    /// </summary>
    public SCStates EventState;

    /// <summary>
    /// The ATR message sent by the card.
    /// </summary>
    public byte[] Atr;

#endregion // Public structure fields

    /// <summary>
    /// Both states start out equal, so a change shows up only after the resource manager updates
    /// EventState.
    /// </summary>
    public SCStateInfo(string readerName, SCStates states) {
      this.EventState = states;
      this.CurrentState = states;

      this.ReaderName = readerName;

      Atr = null;
    }

    /// <summary>
    /// Acknowledges the last observed state so the next wait reports only newer changes.
    /// </summary>
    public void UpdateState() {
      this.CurrentState = this.EventState;
    }

    public bool UnpoweredChangedOnly {
      get {
        // True when the two states differ at most in the Unpowered bit, for example when a card is
        // only powered down.
        return ((uint)CurrentState & (~(uint)SCStates.Unpowered)) == ((uint)EventState & (~(uint)SCStates.Unpowered));
      }
    }
  }
}
