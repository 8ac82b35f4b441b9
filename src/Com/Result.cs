/*
 * Declares Result, which exposes a Status, and ResultCallback, whose onResult receives a value
 * constrained to Result.
 */
namespace Com 
{
	namespace Google 
	{
		namespace Android 
		{
			namespace Gms 
			{
				namespace Common 
				{
					namespace Api 
					{
						public interface Result
						{
							Status getStatus();
						}

						public interface ResultCallback<R> where R : Result
						{
							void onResult(R arg_Result_1);
						}
					}
				}
			}
		}
	}
}
