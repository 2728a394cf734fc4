/*
 * Root input handler at priority 40 that toggles the debug console when the back-quote key event
 * matches; scroll, text, touch and gamepad events are ignored.
 */
using UnityEngine;

public class FHighPriorityDebugInputHandler:FRootInputHandlerInterface {
    
    private const int cRootInputHandlerPriority=40;
    public int GetRootInputHandlerPriority() {
        return cRootInputHandlerPriority;
    }

    public string InputHandlerName { get { return "FHighPriorityDebugInputHandler"; } }
    public void HandleKeyEvent(float deltaTime, FKeyEvent e) {
        // The key is consumed before the HUD checks, so it is swallowed even when no debug page
        // exists.
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.BackQuote, 0)) {
            var gameHUD=FApp.HUD;
            if(gameHUD==null) {
                return;
            }
            var pageDebug=gameHUD.PageDebug;
            if(pageDebug==null) {
                return;
            }
            pageDebug.ToggleConsole();
        }
    }

    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e) {}
    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e) {}
    public void HandleTouchEvent(float deltaTime, FTouch t) {}
    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {}
	}
