/*
 * Fragment that only displays a fixed layout; NewInstance builds it with an empty argument bundle,
 * and the lifecycle overrides just defer to the base class.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AlvaVel.Fragments
{
	public class TestPage : Android.App.Fragment
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}



		public static TestPage NewInstance()
		{
			// An empty Bundle lets callers add arguments before the fragment is attached.
			return new TestPage { Arguments = new Bundle() };
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// A null root means the layout's own root layout attributes are ignored, and the
			// fragment manager adds the returned view to the container.
			return inflater.Inflate(Resource.Layout.Test_Layout, null);
		}

		public async override void OnActivityCreated(Bundle savedInstancesState)
		{
			base.OnActivityCreated(savedInstancesState);
		}
	}
}
