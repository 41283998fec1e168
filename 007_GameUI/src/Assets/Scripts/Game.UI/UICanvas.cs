/*
 * Names the canvases windows open on; Root, Screen and MainStack equal Main.
 */
namespace Peldedex.UI
{
    public enum ECanvasType
    {
        Invalid = 0,
        Main = 1,
        LevelUp = 2,
        Tutorial = 3,
        Popup = 4,
        Root = Main,
        Screen = Main,
        MainStack = Main,
    }
}
