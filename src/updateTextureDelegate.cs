/// <summary>
/// Callback for a texture update; it takes no arguments and returns nothing.
/// </summary>
public delegate void updateTextureDelegate();
