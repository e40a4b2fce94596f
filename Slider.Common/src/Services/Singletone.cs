/*
 * Lazily creates one shared instance per type T with double-checked locking;
 * Activator.CreateInstance needs a public parameterless constructor on T.
 */
using System;

namespace Slider.Common.Services
{
	public class Singletone<T> where T : class
	{
		static readonly object _syncRoot = new object();
		static T _instance;
		protected Singletone() { }

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						if (_instance == null)
							_instance = (T)Activator.CreateInstance(typeof(T));
					}
				}

				return _instance;
			}
		}
	}
}
