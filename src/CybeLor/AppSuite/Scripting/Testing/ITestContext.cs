namespace CybeLor.AppSuite.Scripting.Testing
{
	/// <summary>
	/// Test context.
	/// </summary>
	public interface ITestContext : IUserInteractiveContext
	{
		/// <summary>
		/// Test method.
		/// </summary>
		/// <param name="arg">Argument.</param>
		/// <returns>Result.</returns>
		string TestMethod(string arg);

		/// <summary>
		/// Test property.
		/// </summary>
		string TestProperty	{ get; set; }
	}
}
