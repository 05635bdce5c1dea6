/// <summary>
/// Shared game enums. The first member of each is the value that an unset field holds.
/// </summary>
public enum MODE { NONE, STAGE, BATTLE, HELP, EVALUTION }

public enum STATE { NONE, WAITING, PLAYING, PAUSED, ENDED }

public enum PROCEED { STOPPED, MOVING }

public enum NETWORK { NONE }

public enum ACTION { STAY, ACCEL, PIVOT, LOAD, FIRE, DECODE, HOLD }

public enum VISUALEFFECT { NONE, APPEAR, BLINK, SHOWFAST, SHOWSLOW, HIDEFAST, HIDESLOW, EXPAND, SHRINK, APPEARFROMLEFT, APPEARFROMRIGHT, APPEARFROMTOP, APPEARFROMBOTTOM }

public enum STATUS { NONE, MOVING, RESIZING }
