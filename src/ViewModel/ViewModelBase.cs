using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SOLVOVIO.ViewModel
{
	/// <summary>
	/// Base for all view models. It provides change notification and a display name, plus a Dispose
	/// hook that subclasses override through OnDispose.
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		#region Fields
		string _displayName;
		#endregion
		#region Constructor
		protected ViewModelBase()
		{

		}
		#endregion

		#region DisplayName
		// Returns the user-friendly name of this object.
		public virtual string DisplayName
		{
			get { return _displayName; }
			// Only subclasses can set the name. Setting it always raises PropertyChanged, even
			// when the value is unchanged.
			protected set
			{
				_displayName = value;
				OnPropertyChanged("DisplayName");
			}
		}
		#endregion

		#region debug
		/// <summary>
		/// Because of Conditional("DEBUG"), calls to this method are removed in release builds, so
		/// the reflection lookup costs nothing there.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				var msg = "Invalid property name: " + propertyName;

				// The default is false, so an unknown name only triggers Debug.Fail. Subclasses
				// override the property to make it throw.
				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
				Debug.Fail(msg);
			}
		}

		protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
		#endregion
		#region INotifyPropertyChanged Members
		// This raised when a property on this object has a new value.
		public event PropertyChangedEventHandler PropertyChanged;

		// Raised when a property on this object has a new value.
		protected virtual void OnPropertyChanged(string propertyName)
		{
			VerifyPropertyName(propertyName);

			// The handler is copied to a local first, so a handler removed between the null check
			// and the call cannot cause a null reference.
			var handler = PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}

        protected virtual void OnAllPropertyChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                // An empty property name tells WPF bindings that every property on this object
                // changed.
                var e = new PropertyChangedEventArgs(string.Empty);
                handler(this, e);
            }
        }
		#endregion

		#region IDisposable Members
		// Invoked when this object is being removed from the application and will be subject to garbage collection.
		public void Dispose()
		{
			// This only calls OnDispose. Finalization is not suppressed, so the finalizer still
			// runs later.
			OnDispose();
		}

		protected virtual void OnDispose()
		{
		}
		#endregion

		#region Destructor
		~ViewModelBase()
		{
			// Writes a trace line when the object is collected. This is useful for spotting view
			// models that are never released.
			string msg = string.Format("{0} ({1}) ({2}) Finalized", GetType().Name, DisplayName, GetHashCode());
			Debug.WriteLine(msg);
		}
		#endregion
	}
}
