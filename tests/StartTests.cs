/*
 * Checks how the program answers calls before and after the movie reports ready.
 */
using System.Threading;
using Xunit;

namespace EeePlay.Tests
{
	public class StartTests
	{
		[Fact]
		public void ShownFormAnswersIsReadyAndHoldsRepliesUntilTheMovieIsReady()
		{
			using (Movie movie = new Movie(null))
			{
				movie.Call("isReady");
				// Return values are printed directly, so Next reads them without waiting for
				// readiness.
				Assert.Equal("<true/>", movie.Next());
				movie.Call("NoSuchCommand");
				Assert.Equal("<null/>", movie.Next());
				// Its reply is made and dropped while the movie is not ready.
				Thread.Sleep(1000);
				movie.Call("setSWFIsReady");
				Assert.Equal("<null/>", movie.Next());
				movie.Call("NoSuchCommand");
				Assert.Equal("<null/>", movie.Next());
				// Only the second NoSuchCommand's reply reaches the movie, as an empty string.
				Assert.Equal("<invoke name=\"newMessage\" returntype=\"xml\"><arguments><string></string></arguments></invoke>", movie.Next());
			}
		}
	}
}
