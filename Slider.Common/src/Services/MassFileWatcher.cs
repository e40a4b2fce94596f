/*
 * Watches files and reports which owners are affected by changes. MassFileWatcher groups tracked
 * paths by directory, with one DirectoryFileWatcher per directory, each wrapping a
 * FileSystemWatcher. A file may have several owners. Change events for tracked names are
 * collected, passed through a five-second debouncer, and reported as one set of owners via
 * Changed. A directory watcher is disposed once its last file is untracked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Slider.Common.Utils;

namespace Slider.Common.Services
{
	public class MassFileWatcher<TParent> : IDisposable
	{
		private ConcurrentDictionary<string, DirectoryFileWatcher<TParent>> _watchers = new ConcurrentDictionary<string, DirectoryFileWatcher<TParent>>();
		
		public event Action<IEnumerable<TParent>> Changed;

		public void Track(TParent parent, string path)
		{
			// Paths that do not exist at tracking time are ignored.
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) 
				return;

			var directory = Path.GetDirectoryName(path);

			if (_watchers.TryGetValue(directory, out var watcher))
			{
				watcher.Track(parent, path);
				return;
			}

			var directoryWatcher = new DirectoryFileWatcher<TParent>(directory);
			directoryWatcher.Track(parent, path);
			// Copies the handlers attached to Changed at this moment; handlers added later are not
			// forwarded from this directory, so subscribe before the first Track.
			directoryWatcher.Changed += Changed;

			_watchers.TryAdd(directory, directoryWatcher);
		}

		public void Untrack(TParent parent, string path)
		{
			if (string.IsNullOrEmpty(path)) return;

			var directory = Path.GetDirectoryName(path);
			
			if (_watchers.TryGetValue(directory, out var watcher))
			{
				watcher.Untrack(parent, path);

				// Once its last file is gone the directory watcher is removed and disposed; a
				// later Track creates a fresh one.
				if (!watcher.HasFiles)
				{
					_watchers.TryRemove(directory, out _);
					watcher.Dispose();
				}
			}
		}

		public void Dispose()
		{
			foreach (var watcher in _watchers)
			{
				watcher.Value.Changed -= Changed;
				watcher.Value.Dispose();
			}
		}
	}

	class DirectoryFileWatcher<TParent>: IDisposable
	{
		public string Directory { get; set; }

		/// <summary>
		/// Keyed by file name without directory, mapping to the set of owners tracking that file.
		/// </summary>
		private ConcurrentDictionary<string, HashSet<TParent>> _files = new ConcurrentDictionary<string, HashSet<TParent>>();
		/// <summary>
		/// Names changed since the last report, guarded by _lock.
		/// </summary>
		private HashSet<string> _changed = new HashSet<string>();
		/// <summary>
		/// Guards the owner sets and _changed, since FileSystemWatcher events arrive on thread-pool
		/// threads.
		/// </summary>
		private object _lock = new object();
		private FileSystemWatcher _watcher;
		private Debouncer _eventDebouncer;

		public event Action<IEnumerable<TParent>> Changed;

		public bool HasFiles => _files.Count > 0;

		public DirectoryFileWatcher(string directory)
		{
			Directory = directory;
			_eventDebouncer = new Debouncer(TimeSpan.FromSeconds(5), RaiseChanged);
			// Size, last-write and creation-time changes raise events, for files directly in this
			// directory only.
			_watcher = new FileSystemWatcher(directory)
			{
				NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
				EnableRaisingEvents = true
			};

			_watcher.Changed += OnFileChanged;
		}

		public void Track(TParent parent, string path)
		{
			var name = Path.GetFileName(path);
			if (!_files.ContainsKey(name))
			{
				_files.TryAdd(name, new HashSet<TParent> { parent });
				return;
			}
			lock (_lock) _files[name].Add(parent);
		}

		public void Untrack(TParent parent, string path)
		{
			var name = Path.GetFileName(path);
			// With several owners only this one is removed; otherwise the whole file entry is
			// dropped.
			if (_files.TryGetValue(name, out var set) && set.Count > 1)
			{
				lock (_lock) _files[name].Remove(parent);
				return;
			}
			_files.TryRemove(name, out var _);
		}

		public void Dispose()
		{
			_watcher.Dispose();
			_eventDebouncer.Dispose();
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			// e.Name is relative to the watched directory, matching the file-name keys.
			if (!_files.ContainsKey(e.Name)) return;
			
			lock (_lock)
			{
				_changed.Add(e.Name);
				_eventDebouncer.Invoke();
			}
		}

		private void RaiseChanged()
		{
			var changedParents = new HashSet<TParent>();
			lock (_lock)
			{
				foreach (var name in _changed)
				{
					// A file untracked since its change has no owners left to report.
					if (!_files.TryGetValue(name, out var parents)) continue;
					foreach (var parent in parents)
					{
						changedParents.Add(parent);
					}
				}
				_changed.Clear();
			}
			// Runs outside the lock with distinct owners; the set may be empty if all changed
			// files were untracked meanwhile.
			Changed?.Invoke(changedParents);
		}
	}
}
