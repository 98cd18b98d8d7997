/*
 * Reads data files stored as TextAssets inside asset bundles, preferring a bundle on the
 * persistent path over the streaming one. InitList reads the list bundle into list, mapping each
 * file name's FNV hash to a bundle path built from its content hash. Exist, Read and ReadAsync
 * look names up there, so they find nothing until InitList has run. ReadAsync merges concurrent
 * requests for the same name into one load through async_requests.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Module {
	[Export]
	public static class File {
		[NotExport]
		public const string DIR = "files";

		private static readonly string Streaming = Path.Streaming + DIR + "/";
		private static readonly string Persistent = Path.Persistent + DIR + "/";
		private static readonly Dictionary<uint, string> list = new Dictionary<uint, string>();
		private static readonly Dictionary<uint, Callback> async_requests = new Dictionary<uint, Callback>();
		/// <summary>
		/// Shared zero-length result for unknown names, so callers get an empty array rather than
		/// null.
		/// </summary>
		private static readonly byte[] Empty = new byte[0];

		[NotExport]
		public static void InitList() {
			if(Path.FileList == null)
				return;

			Load(Path.FileList, (name, hash) => {
				// Dictionary.Add throws if two entries share a name hash.
				list.Add(name, Path.GetHashPath(name, hash));
			});
		}

		public delegate void Loader(UInt32 name, byte[] hash);
		public delegate void Callback(byte[] bytes);

		public static void Load(byte[] list, Loader loader) {
			string file_path = Path.GetHashPath(list);

			string path = Persistent + file_path;
			AssetBundle ab;
			if(System.IO.File.Exists(path)) {
				ab = AssetBundle.LoadFromFile(path);
			} else {
				path = Streaming + file_path;
				ab = AssetBundle.LoadFromFile(path);
			}

			byte[] bytes = ab.LoadAsset<TextAsset>("Assets/list.bytes").bytes;
			ab.Unload(true);
			MemoryStream stream = new MemoryStream(bytes);
			stream.Seek(0, SeekOrigin.Begin);

			using(BinaryReader file = new BinaryReader(stream)) {
				// Each record is a 4-byte name hash plus a 16-byte hash; a 44-byte stream yields
				// two records, then ReadBytes returns 0 bytes and the loop breaks.
				while(true) {
					try {
						UInt32 a = file.ReadUInt32();
						byte[] b = file.ReadBytes(16);
						if(b.Length < 16)
							break;

						loader(a, b);

					} catch(EndOfStreamException) {
						break;
					}
				}
			}
		}

		public static bool Exist(string filename) {
			// Only consults list, so a name whose hash collides with a listed one also counts as
			// present.
			UInt32 fileNameHash = Path.FNV(filename);

			if(list.ContainsKey(fileNameHash))
				return true;

			return false;
		}

		public static byte[] Read(string filename) {

			UInt32 fileNameHash = Path.FNV(filename);

			string file_path;
			if(list.TryGetValue(fileNameHash, out file_path)) {
				string path = Persistent + file_path;
				AssetBundle ab;
				if(System.IO.File.Exists(path)) {
					ab = AssetBundle.LoadFromFile(path);
				} else {
					path = Streaming + file_path;
					ab = AssetBundle.LoadFromFile(path);
				}

				// LoadAsset returns null for a missing asset, so .bytes would then throw.
				byte[] bytes = ab.LoadAsset<TextAsset>("Assets/" + filename + ".bytes").bytes;

				ab.Unload(true);

				return bytes;
			}

			return Empty;
		}

		public static void ReadAsync(string filename, Callback action) {
			UInt32 hash = Path.FNV(filename);

			Callback callback;
			// A load for this name is already pending, so the action joins it; the combined
			// delegate must be stored back because delegates are immutable.
			if(async_requests.TryGetValue(hash, out callback)) {
				callback += action;
				async_requests[hash] = callback;
				
			} else {
				string file_path;
				if(list.TryGetValue(hash, out file_path)) {
					// Registered before loading starts so later calls for the same name join this
					// request.
					async_requests[hash] = action;

					string path = Persistent + file_path;
					AssetBundleCreateRequest create;
					if(System.IO.File.Exists(path)) {
						create = AssetBundle.LoadFromFileAsync(path);
					} else {
						path = Streaming + file_path;
						create = AssetBundle.LoadFromFileAsync(path);
					}

					TinyMUD.Loop.Wait(create, () => {
						AssetBundle assetbundle = create.assetBundle;
						AssetBundleRequest load = assetbundle.LoadAssetAsync<TextAsset>("Assets/" + filename + ".bytes");
						TinyMUD.Loop.Wait(load, () => {
							byte[] bytes = (load.asset as TextAsset).bytes;
							assetbundle.Unload(true);
							// Read at completion so callbacks added during the load are included;
							// removing the entry before invoking lets a callback start a fresh
							// load.
							Callback c = async_requests[hash];
							async_requests.Remove(hash);
							try {
								// An exception stops the remaining callbacks in the combined
								// delegate and is then swallowed.
								c(bytes);
							} catch(System.Exception) { }
						});
					});

				} else {
					try {
						// Unknown names invoke the action immediately, before ReadAsync returns,
						// with Empty.
						action(Empty);
					} catch(System.Exception) { }
				}
			}
		}

		[NotExport]
		public static TinyMUD.Async<byte[]> ReadAsync(string filename) {
			Action<Action<byte[]>> a = (callback) => {
				ReadAsync(filename, (bytes) => {
					callback(bytes);
				});
			};
			return TinyMUD.Async.Create(a);
		}
	}
}
