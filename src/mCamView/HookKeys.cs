/*
 * Installs a low-level keyboard hook through coredll and turns each key-down into a HookEvent call
 * that carries the raw hook arguments and a copy of the key record. Start installs the hook at
 * most once, and Stop removes it so that Start can install it again. While the hook is installed,
 * HookProcedure runs for every keyboard message. It swallows the key when a handler returns
 * HOOK_KEY_TAKEN and otherwise hands it to the next hook.
 */
using System;
using System.Runtime.InteropServices;

namespace mCamView
{
	/// <summary>
	/// Low-level keyboard hook through coredll. Every key press is offered to HookEvent; a
	/// handler that returns 240 takes the key, anything else passes it on.
	/// </summary>
	public class HookKeys
	{
		/// <summary>
		/// The handler's int return value decides what happens to the key: only HOOK_KEY_TAKEN
		/// keeps it from the next hook.
		/// </summary>
		public delegate int HookEventHandler(HookEventArgs e, KeyBoardInfo keyBoardInfo);
		public event HookEventHandler HookEvent;

		private delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

		private const int WH_KEYBOARD_LL = 20;
		private const int WM_KEYDOWN = 0x0100;
		public const int HOOK_KEY_TAKEN = 240;

		/// <summary>
		/// Sequential layout lets Marshal.PtrToStructure copy the record that lParam points to
		/// field by field, so the field order must stay as declared.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct KBDLLHOOKSTRUCT
		{
			public int vkCode;
			public int scanCode;
			public int flags;
			public int time;
			public IntPtr dwExtraInfo;
		}

		// Kept referenced while the hook lives, so the collector does not free it.
		private HookProc hookDeleg;
		private IntPtr hookHandle = IntPtr.Zero;

		[DllImport("coredll.dll")]
		private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("coredll.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("coredll.dll")]
		private static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("coredll.dll")]
		private static extern IntPtr GetModuleHandle(string mod);

		public void Start()
		{
			// A second Start while the hook is installed returns early, so a live hook never has
			// its delegate replaced.
			if(hookHandle != IntPtr.Zero)
			{
				return;
			}
			hookDeleg = new HookProc(HookProcedure);
			// Thread id 0 together with this module's handle asks for a hook on all threads. If
			// the call fails and returns zero, hookHandle stays zero and Start can be tried again.
			hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, hookDeleg, GetModuleHandle(null), 0);
		}

		public void Stop()
		{
			if(hookHandle != IntPtr.Zero)
			{
				UnhookWindowsHookEx(hookHandle);
				// Resetting the handle to zero lets Start install the hook again and makes a
				// repeated Stop do nothing.
				hookHandle = IntPtr.Zero;
			}
		}

		private int HookProcedure(int code, IntPtr wParam, IntPtr lParam)
		{
			// Negative codes, key-ups and other messages skip the handler, and lParam is only read
			// when someone has subscribed.
			if(code >= 0 && wParam.ToInt32() == WM_KEYDOWN && HookEvent != null)
			{
				KBDLLHOOKSTRUCT hookStruct = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
				HookEventArgs e = new HookEventArgs();
				e.Code = code;
				e.wParam = wParam;
				e.lParam = lParam;
				KeyBoardInfo keyBoardInfo = new KeyBoardInfo();
				keyBoardInfo.vkCode = hookStruct.vkCode;
				keyBoardInfo.scanCode = hookStruct.scanCode;
				keyBoardInfo.flags = hookStruct.flags;
				keyBoardInfo.time = hookStruct.time;
				// If several handlers subscribe, only the last one's return value is compared.
				if(HookEvent(e, keyBoardInfo) == HOOK_KEY_TAKEN)
				{
					return HOOK_KEY_TAKEN;
				}
			}
			// Every key that is not taken goes on to the next hook, including when no handler is
			// set.
			return CallNextHookEx(hookHandle, code, wParam, lParam);
		}
	}
}
