/*
 * Registers MainViewModel once behind the common service locator, so binding and Cleanup both get
 * the same SimpleIoc instance.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace alroNo.ViewModel
{
	public class ViewModelLocator
	{
		static ViewModelLocator ()
		{
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
			SimpleIoc.Default.Register<MainViewModel>();
		}

		public MainViewModel Main
		{
			get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
		}

		public static void Cleanup()
		{
			ServiceLocator.Current.GetInstance<MainViewModel>().Cleanup();
		}
	}
}
