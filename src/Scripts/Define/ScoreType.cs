/// <summary>
/// Six score kinds, numbered from BALL = 0 to WORD = 5.
/// </summary>
public enum ScoreType { BALL, REDBALL, JUMP, GOALLINE, RANK, WORD };
