/*
 * Packs a delegate and up to four context arguments into a value-type closure that can be stored
 * and invoked later. Each Create overload converts its arguments with SValue.Writer into the
 * closure's numbered slots, stores the delegate, and picks a wrapper matching the arity. Invoke
 * hands the stored closure to that wrapper.
 */
using Common;

using System;

namespace CalraBex {
	
	public struct ActionClosure {
		
		private Closure _closure;
		/// <summary>
		/// Null on a default or reset instance, which makes Invoke do nothing.
		/// </summary>
		private Action<Closure> _wrapper;
		
		/// <summary>
		/// Clears the wrapper first, so any later Invoke is a no-op even before the closure itself
		/// is reset.
		/// </summary>
		public void Reset() {
			_wrapper = null;
			_closure.Reset();
		}

		public void Invoke() {
			if(_wrapper != null) {
				_wrapper(_closure);
			}
		}

		public static ActionClosure Create(Action action) {
			return new ActionClosure() {
				_closure = new Closure() {
					_delegate = action,
				},
				_wrapper = delegate(Closure e) {
					e.Invoke();
				},
			};
		}

		/// <summary>
		/// ctx is kept in slot _0 as the SValue.Writer result rather than as a typed field.
		/// </summary>
		public static ActionClosure Create<T>(Action<T> action, T ctx) {
			return new ActionClosure() {
				_closure = new Closure() {
					_0 = SValue.Writer<T>.invoke(ctx),
					_delegate = action,
				},
				_wrapper = ActionClosureWrapper<T>._default,
			};
		}

		public static ActionClosure Create<T0, T1>(Action<T0, T1> action, T0 ctx0, T1 ctx1) {
			return new ActionClosure() {
				_closure = new Closure() {
					_0 = SValue.Writer<T0>.invoke(ctx0),
					_1 = SValue.Writer<T1>.invoke(ctx1),
					_delegate = action,
				},
				_wrapper = ActionClosureWrapper<T0, T1>._default,
			};
		}

		public static ActionClosure Create<T0, T1, T2>(Action<T0, T1, T2> action, T0 ctx0, T1 ctx1, T2 ctx2) {
			return new ActionClosure() {
				_closure = new Closure() {
					_0 = SValue.Writer<T0>.invoke(ctx0),
					_1 = SValue.Writer<T1>.invoke(ctx1),
					_2 = SValue.Writer<T2>.invoke(ctx2),
					_delegate = action,
				},
				_wrapper = ActionClosureWrapper<T0, T1, T2>._default,
			};
		}

		public static ActionClosure Create<T0, T1, T2, T3>(Action<T0, T1, T2, T3> action, T0 ctx0, T1 ctx1, T2 ctx2, T3 ctx3) {
			return new ActionClosure() {
				_closure = new Closure() {
					_0 = SValue.Writer<T0>.invoke(ctx0),
					_1 = SValue.Writer<T1>.invoke(ctx1),
					_2 = SValue.Writer<T2>.invoke(ctx2),
					_3 = SValue.Writer<T3>.invoke(ctx3),
					_delegate = action,
				},
				_wrapper = ActionClosureWrapper<T0, T1, T2, T3>._default,
			};
		}
	}
}
