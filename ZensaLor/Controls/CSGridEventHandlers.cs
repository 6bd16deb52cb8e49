namespace ZensaLor.Controls
{
	/// <summary>
	/// Handlers of the grid's error events and of its button cells.
	/// </summary>
	public delegate void OnCSGridErrorEventHandler(object sender, CSGridErrorEventArgs e);

	public delegate void OnCSGridRowEventHandler(object sender, CSGridButtonCellClickedEventArgs e);
}
