// Stand-in for the game's iOS in-app purchase plugin (INAPP): no App Store here. The product list request finishes at
// once with no products, and its callback runs.
using System;

public static class INAPP
{
	public static void RequestAppleProducts(Action onProductsReceived)
	{
		if (onProductsReceived != null)
			onProductsReceived();
	}
}
