/*
 * Callback that receives a param object together with the avatar Image.
 */
using Graphics;
using Common;

public delegate void loadAvatarDelegate(object param, Image texture);
