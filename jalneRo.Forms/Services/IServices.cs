/*
 * Gives access to the app services and the page service together.
 */
namespace jalneRo.Services {
	public interface IServices {
		IAppServices AppService { get; }

		IPageService PageService { get; }
	}
}
