/*
 * Contract for showing and hiding an on-screen touch keyboard on request.
 */
namespace ralvaTra.Acquire.Controls.Touch
{
	public interface ITouchKeyboardProvider
	{
		void ShowTouchKeyboard();
		void HideTouchKeyboard();
	}
}
