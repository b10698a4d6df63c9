/// <summary>
/// Called by a TextBehavior after its text is looked up and before it is committed, so the handler
/// can change tempText.
/// </summary>
public delegate void OnLocalize(TextBehavior tb);
