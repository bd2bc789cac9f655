/*
 * Holds the app's static reference data, which is fetched once from the server at startup and then
 * read by the rest of the program. Initialize builds the facility shapes locally, then starts a
 * coroutine that waits for the request queue to drain and sends the app data request. On a
 * successful reply it replaces the obstacle types, aircraft makes, models, categories, help assets
 * and permission lists, then calls the completion callback. The image helpers queue downloads into
 * the asset cache under the same "models/" and "obstacles/" paths that GetTextureFromCache later
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Data.Json;
using Data.Json.App;

namespace Data
{
	public static class AppData
	{
		/// <summary>
		/// Set by Initialize and called at the end of OnGetAppDataResponse, after a successful
		/// reply or a server-reported error, but not after a transport error.
		/// </summary>
		static Action m_OnFetchDataCompleteCB;

		/// <summary>
		/// Empty defaults let the lookups and read-only accessors run before the server data
		/// arrives; they just find nothing.
		/// </summary>
		static ServerConstants m_ServerConstants = new ServerConstants();
		static FacilityShape[] m_FacilityShapes = new FacilityShape[0];
		static ObstacleType[] m_ObstacleTypes = new ObstacleType[0];

		static AircraftMake[] m_AircraftTypes = new AircraftMake[0];
		static List<AircraftModel> m_AircraftModels = new List<AircraftModel>();
		/// <summary>
		/// Filled from every model of every make; if two models share an id, the one read later
		/// overwrites the earlier.
		/// </summary>
		static Dictionary<int, AircraftModel> m_AircraftModelsById = new Dictionary<int, AircraftModel>();
		static Dictionary<int, string> m_AircraftCategoriesById = new Dictionary<int, string>();
		static List<AircraftCategory> m_AircraftCategories = new List<AircraftCategory>();
		
		static HelpAsset[] m_HelpAssets = new HelpAsset[0];
		static List<AdminPermission> m_StufePermissions = new List<AdminPermission>();
		static List<AdminPermission> m_TabAccessPermissions = new List<AdminPermission>();
		static List<AdminPermission> m_WriteAccessPermissions = new List<AdminPermission>();


		public static ServerConstants constants { get { return m_ServerConstants; } }
		/// <summary>
		/// Each read creates a new wrapper over the current backing array, so a wrapper kept across
		/// a refetch still shows the old array, because the field is reassigned rather than
		/// refilled.
		/// </summary>
		public static ReadOnlyCollection<ObstacleType> obstacleTypes { get { return new ReadOnlyCollection<ObstacleType>(m_ObstacleTypes); } }
		public static ReadOnlyCollection<AircraftMake> aircraftTypes { get { return new ReadOnlyCollection<AircraftMake>(m_AircraftTypes); } }
		/// <summary>
		/// This list is cleared and refilled in place, so a wrapper kept by a caller shows the
		/// refetched models.
		/// </summary>
		public static ReadOnlyCollection<AircraftModel> aircraftModels { get { return new ReadOnlyCollection<AircraftModel>(m_AircraftModels); } }
		public static ReadOnlyDictionary<int, string> aircraftCategoriesById { get { return new ReadOnlyDictionary<int, string>(m_AircraftCategoriesById); } }
		public static ReadOnlyCollection<AircraftCategory> aircraftCategories { get{ return new ReadOnlyCollection<AircraftCategory>(m_AircraftCategories); } }

		public static ReadOnlyCollection<HelpAsset> helpAssets { get { return new ReadOnlyCollection<HelpAsset>(m_HelpAssets); } }

		public static ReadOnlyCollection<AdminPermission> stufePermissions { get { return new ReadOnlyCollection<AdminPermission>(m_StufePermissions); } }
		public static ReadOnlyCollection<AdminPermission> tabAccessPermissions { get { return new ReadOnlyCollection<AdminPermission>(m_TabAccessPermissions); } }
		public static ReadOnlyCollection<AdminPermission> writeAccessPermissions { get { return new ReadOnlyCollection<AdminPermission>(m_WriteAccessPermissions); } }


		/// <summary>
		/// Linear scan that returns the first type with a matching id, or null when none matches or
		/// the data has not loaded yet.
		/// </summary>
		public static ObstacleType GetObstacleTypeByID(int typeID)
		{
			for(int index = 0; index < m_ObstacleTypes.Length; ++index)
			{
				if(m_ObstacleTypes[index].id == typeID)
				{
					return m_ObstacleTypes[index];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null until Initialize has filled the four shapes.
		/// </summary>
		public static FacilityShape GetFacilityShapeByID(FacilityShape.ShapeID shapeID)
		{
			for(int index = 0; index < m_FacilityShapes.Length; ++index)
			{
				if(m_FacilityShapes[index].id == shapeID)
				{
					return m_FacilityShapes[index];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for an unknown id, because TryGetValue leaves the out value at its default.
		/// </summary>
		public static AircraftModel GetAircraftTypeByID(int typeID)
		{
			AircraftModel value;
			m_AircraftModelsById.TryGetValue(typeID, out value);
			return value;
		}

		public static Texture2D GetAircraftTexture(UserAircraft aircraft)
		{
			return GetAircraftTexture(aircraft.aircraftModel);
		}
		/// <summary>
		/// The "models/" prefix matches the cache path used in GetPlaneImageRequests, so this finds
		/// images that DownloadPlaneImages stored.
		/// </summary>
		public static Texture2D GetAircraftTexture(AircraftModel model)
		{
			string fileName = model.GetFileName();
			return GetTextureFromCache("models/" + fileName);
		}

		/// <summary>
		/// The 2x2 size is only a placeholder, because LoadImage resizes the texture to the decoded
		/// image. When the cache has no bytes for the path, a blank 512x512 texture is returned, so
		/// callers never get null.
		/// </summary>
		public static Texture2D GetTextureFromCache(string path)
		{
			byte[] imageData = Systems.AssetCache.GetAsset(path);

			if(imageData != null)
			{
				Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				texture.LoadImage(imageData);
				texture.wrapMode = TextureWrapMode.Clamp;
				return texture;
			}
			//On Error
			return new Texture2D(512, 512);
		}
		
		/// <summary>
		/// The coroutine runs on coroutineOwner, so that object must stay active until the fetch
		/// finishes. The facility shapes are built synchronously, so they are ready before the
		/// request is sent.
		/// </summary>
		public static void Initialize(MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB)
		{
			m_OnFetchDataCompleteCB = onFetchDataCompleteCB;

			// Builds one shape per ShapeID value from 0 to 3. Each name is "Hangar" followed by
			// the enum value's name.
			m_FacilityShapes = new FacilityShape[4];
			for(int index = 0; index < m_FacilityShapes.Length; index++)
			{
				m_FacilityShapes[index] = new FacilityShape();
				m_FacilityShapes[index].id = (FacilityShape.ShapeID)index;
				m_FacilityShapes[index].name = "Hangar" + ((FacilityShape.ShapeID)index).ToString();

				m_FacilityShapes[index].GenerateMesh();
			}

			var request = new TeldelixWebRequest<AppDataResponse>(WebConfig.webHostAPI + "getAppData.php");
			coroutineOwner.StartCoroutine(OnGetAppDataResponse(request));
		}
		static IEnumerator OnGetAppDataResponse(TeldelixWebRequest<AppDataResponse> request)
		{
			// The queue is flushed and drained first, so this request is sent only after all
			// earlier queued requests.
			RequestQueue.Flush();
			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();


			// On a transport error the request is logged and the coroutine ends without calling
			// the completion callback.
			if(request.isError)
			{
				request.LogOut();
				yield break;
			}

			var response = request.response;
			// An error number of 1 means success. Any other value shows the error, keeps the
			// earlier data and still calls the callback below.
			if (response.error.err_numb == 1)
			{
				m_ServerConstants = response.constants;
				m_ObstacleTypes = response.obstacleTypes;

				for(int x = 0; x < m_ObstacleTypes.Length; ++x)
				{
					m_ObstacleTypes[x].Initialize();
				}

				m_AircraftTypes = response.aircraftTypes;
				// Clearing first keeps a repeated fetch from adding duplicate models.
				m_AircraftModels.Clear();
				m_AircraftModelsById.Clear();
				m_AircraftCategoriesById.Clear();
				for(int index = 0; index < m_AircraftTypes.Length; index++)
				{
					// Each make is initialized before its models are indexed.
					m_AircraftTypes[index].Initialize();
					for(int x = 0; x < m_AircraftTypes[index].models.Length; x++)
					{
						m_AircraftModelsById[m_AircraftTypes[index].models[x].id] = m_AircraftTypes[index].models[x];
						m_AircraftModels.Add(m_AircraftTypes[index].models[x]);
					}
				}
				// Maps category ids to names; if an id repeats, the last name wins.
				foreach(AircraftCategory category in response.aircraftCategories)
				{
					m_AircraftCategoriesById[category.id] = category.name;
				}
				// Copies the categories, then sorts the copy by ascending id; for example, ids 3,
				// 1, 2 become 1, 2, 3.
				m_AircraftCategories = new List<AircraftCategory>(response.aircraftCategories);
				m_AircraftCategories.Sort((AircraftCategory a, AircraftCategory b) => { return a.id.CompareTo(b.id); });

				m_HelpAssets = response.helpAssets;
				
				// Splits permissions into three lists by category. A permission whose category
				// matches no case is dropped.
				m_StufePermissions.Clear();
				m_TabAccessPermissions.Clear();
				m_WriteAccessPermissions.Clear();
				foreach(AdminPermission permission in response.adminPermissions)
				{
					switch(permission.PermissionType)
					{
						case AdminPermission.Category.Stufe:
							m_StufePermissions.Add(permission);
							break;
						case AdminPermission.Category.TabAccess:
							m_TabAccessPermissions.Add(permission);
							break;
						case AdminPermission.Category.WriteAccess:
							m_WriteAccessPermissions.Add(permission);
							break;
					}
				}
			}
			else
			{
				request.ShowError();
			}

			m_OnFetchDataCompleteCB();

		}

		/// <summary>
		/// Builds one request per aircraft: the web URL is the host plus the file path, the cache
		/// path is "models/" plus the file name, and the model's version is passed along.
		/// </summary>
		public static List<Systems.Networking.ImageDownloader.Request> GetPlaneImageRequests(UserAircraft[] arrUserAircraft)
		{
			List<Systems.Networking.ImageDownloader.Request> arrRequests = new List<Systems.Networking.ImageDownloader.Request>();
			for(int index = 0; index < arrUserAircraft.Length; ++index)
			{
				string fileName = arrUserAircraft[index].GetFileName();

				string webURL = WebConfig.webHost + arrUserAircraft[index].GetFilePath();
				string cacheFilePath = "models/" + fileName;
				arrRequests.Add(new Systems.Networking.ImageDownloader.Request(webURL, cacheFilePath, arrUserAircraft[index].aircraftModel.version, null));
			}
			return arrRequests;
		}
		/// <summary>
		/// Starts the downloads at once on the shared coroutine behaviour and returns the
		/// downloader so the caller can track it. The completion lambda ignores its downloader
		/// argument.
		/// </summary>
		public static Systems.Networking.ImageDownloader DownloadPlaneImages(UserAircraft[] arrUserAircraft, Action onCompleteCB)
		{
			Systems.Networking.ImageDownloader imageDownloader = new Systems.Networking.ImageDownloader(GetPlaneImageRequests(arrUserAircraft).ToArray(), Utility.CoroutineBehaviour.instance, (Systems.Networking.ImageDownloader ImageDownloader) =>
			{
				onCompleteCB();
			});
			imageDownloader.DownloadImages();
			return imageDownloader;
		}
		
		/// <summary>
		/// Builds one request per obstacle type under "obstacles/", plus one under
		/// "obstacles/dimensions/" when the type has a dimension image; both use the type's
		/// version. For example, three types with one dimension image give four requests.
		/// </summary>
		public static Systems.Networking.ImageDownloader DownloadObstacleImages(Action onCompleteCB)
		{
			List<Systems.Networking.ImageDownloader.Request> arrRequests = new List<Systems.Networking.ImageDownloader.Request>();
			for(int index = 0; index < m_ObstacleTypes.Length; ++index)
			{
				string fileName = m_ObstacleTypes[index].fileName;
				string webURL = WebConfig.webHost + m_ObstacleTypes[index].filePath;
				string cacheFilePath = "obstacles/" + fileName;
				arrRequests.Add(new Systems.Networking.ImageDownloader.Request(webURL, cacheFilePath, m_ObstacleTypes[index].version, null));

				if(m_ObstacleTypes[index].hasDimensionImage)
				{
					fileName = m_ObstacleTypes[index].dimensionFileName;
					webURL = WebConfig.webHost + m_ObstacleTypes[index].dimensionFilePath;
					cacheFilePath = "obstacles/dimensions/" + fileName;
					arrRequests.Add(new Systems.Networking.ImageDownloader.Request(webURL, cacheFilePath, m_ObstacleTypes[index].version, null));
				}
			}
			Systems.Networking.ImageDownloader imageDownloader = new Systems.Networking.ImageDownloader(arrRequests.ToArray(), Utility.CoroutineBehaviour.instance, (Systems.Networking.ImageDownloader ImageDownloader) =>
			{
				onCompleteCB();
			});
			imageDownloader.DownloadImages();
			return imageDownloader;
		}
	}
}
