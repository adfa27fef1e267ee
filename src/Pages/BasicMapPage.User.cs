/*
 * Saves one user's account details to local storage as JSON, replacing any earlier copy and
 * updating the app-wide user record along the way.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLStorage;
using BuckShot.Models;
using static BuckShot.App;

namespace BuckShot{
	public partial class BasicMapPage : ContentPage {

		private async System.Threading.Tasks.Task storeUsers(string uname, string email, int sub, string subName, int feats, DateTime start, int user_id, string token)  {
			IFileSystem fileSystem = FileSystem.Current;
			IFolder rootFolder = await fileSystem.LocalStorage.CreateFolderAsync ("BuckShot",CreationCollisionOption.OpenIfExists);
			// ReplaceExisting keeps only the latest user's file.
			IFile userFile = await rootFolder.CreateFileAsync ("user.txt", PCLStorage.CreationCollisionOption.ReplaceExisting);
			// App.userInfo is set before the write, so it changes even if the write fails; Objects
			// handling adds $id metadata to the JSON.
			var txt = JsonConvert.SerializeObject (App.userInfo = new UserStorage (uname, email, sub, subName, feats, start, user_id, token), new JsonSerializerSettings () {
				PreserveReferencesHandling = PreserveReferencesHandling.Objects });        
			await userFile.WriteAllTextAsync (txt);
		}
	}
}
