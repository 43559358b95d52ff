namespace ralvaTra.Signum.MachineLearning.Logics {
	/// <summary>
	/// Outcome of SVMHelper.Estimate (the C/gamma grid search).
	/// </summary>
	public enum EstimateStatus {
		Finished
	}
}
