/*
 * Contract for a popup window: shown state, hiding, close callbacks, focus changes, top bar and
 * black background behavior.
 */
using System;

public interface iWindow
{
    void SetBlackStatus(bool status);

    bool StillShowTopBar();

    void Hide();

    void HideImmediately();

    bool CanCloseFromBlackClick();

    bool Shown();

    void AddOnCloseCallback(Action cb);

    bool IsBlackEnabled();

    void LostFocus();

    void GainedFocus();

    bool HasCustomPendingSkuMessage();
}
