/*
 * Gives the loader a single initialization step, ToadPluginImplementation.
 */
using Quest.Toad.Loading;


namespace Quest.Toad.Implementation
{
	public class ImplementationInit : IAssemblyInit
	{
		public InitSteps GetInitializationSteps
		{
			get
			{
				return new InitSteps(new IInitStep[]
				{
					new ToadPluginImplementation()
				});
			}
		}
	}
}
