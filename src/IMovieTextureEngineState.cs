/// <summary>
/// Names seven engine states with explicit values zero through six.
/// </summary>
public enum IMovieTextureEngineState {
	NOT_READY                 = 0,
	READY                     = 1,
	END                       = 2,
	PLAYING                   = 3,
	PAUSED                    = 4,
	STOPPED                   = 5,
	ERROR                     = 6,
}
