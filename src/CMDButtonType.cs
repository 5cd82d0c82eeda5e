/// <summary>
/// Two command-button states: Hidden is zero and Visible is one.
/// </summary>
public enum CMDButtonType
{ 
    Hidden = 0,
    Visible=1
}
