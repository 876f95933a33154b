using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
namespace CM2Interop {
	/// <summary>Wrapper type around the native CM2 interop.</summary>
	public class CM2BaseCLI: IDisposable {
		private NativeProgressUpdateDelegate _progressChanged;
		public event  NativeProgressUpdateDelegate ProgressChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				_progressChanged = (NativeProgressUpdateDelegate)Delegate.Combine(_progressChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				_progressChanged = (NativeProgressUpdateDelegate)Delegate.Remove(_progressChanged, value);
			}
		}
		[SpecialName()]
		protected void raise_ProgressChanged(double value0) {
			NativeProgressUpdateDelegate handler = _progressChanged;
			if (handler != null) {
				handler(value0);
			}
		}
		protected unsafe CM2Native.CM2Base* _ptr;
		protected bool _enable_interrupt;
		protected NativeProgressUpdateDelegate _fpud;
		protected GCHandle _fpud_h;
		protected double _curp;
		protected bool _cancelling;
		public unsafe CM2BaseCLI() {
			_ptr = null;
			_curp = 0;
			_cancelling = false;
		}
		private void ReleaseResources() {
			DeleteInterrupt();
		}
		public void DeleteInterrupt() {
			// Free the handle only when a delegate is held, so a second call does not free it
			// again.
			if (_fpud != null) {
				_fpud_h.Free();
				_fpud = null;
			}
			// Resets the high-water mark so the next run raises from its first positive value.
			_curp = 0;
		}
		/// <summary>
		/// With enable, the mesher's progress reaches UpdateProgressHandler, which raises
		/// ProgressChanged and passes a Stop on to the run; without, the handler is released.
		/// </summary>
		public void EnableInterrupt([MarshalAs(UnmanagedType.U1)]bool enable) {
			DeleteInterrupt();
			_enable_interrupt = enable;
			if (enable) {
				_fpud = new NativeProgressUpdateDelegate(UpdateProgressHandler);
				// Held by a handle so the delegate lives as long as the native side may call it;
				// DeleteInterrupt frees the handle.
				_fpud_h = GCHandle.Alloc(_fpud);
			}
		}
		public unsafe void UpdateProgressHandler(double progress) {
			// While cancelling, each progress report passes the stop to the native side; nothing
			// happens when no native pointer is set.
			if (_cancelling) {
				CM2Native.CM2Base* basePtr = _ptr;
				if (basePtr != null) {
					Module1.sf(basePtr);
				}
			}
			// Raise only when progress goes up, so a repeated or lower value stays silent; e.g.
			// 0.4, 0.4, 0.3, 0.5 raises for 0.4 and 0.5.
			if (progress > _curp) {
				NativeProgressUpdateDelegate handler = _progressChanged;
				if (handler != null) {
					handler(progress);
				}
				_curp = progress;
			}
		}
		public void Stop() {
			_cancelling = true;
		}
		public void ClearCancel() {
			_cancelling = false;
		}
		public void ResetProrgess() {
			_curp = 0;
		}
		/// <summary>
		/// Native callback resources are released only on explicit disposal.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing) {
			if (disposing) {
				ReleaseResources();
			}
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
