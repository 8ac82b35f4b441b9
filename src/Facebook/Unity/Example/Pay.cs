/*
 * Example menu screen where the user types a product and presses a button to call FB.Canvas.Pay
 * with that product, the action "purchaseitem" and quantity 1; the menu's shared HandleResult
 * receives the response.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity.Example
{
    class Pay : MenuBase
    {
        private string payProduct = string.Empty;

        protected override void GetGui()
        {
            this.LabelAndTextField("Product: ", ref payProduct);
            if (this.Button("Call Pay"))
            {
                this.CallFBPay();
            }
            GUILayout.Space(10);
        }

        private void CallFBPay()
        {
            // The null arguments leave every other optional purchase setting unspecified.
            FB.Canvas.Pay(
                payProduct,
                "purchaseitem",
                1,
                null,
                null,
                null,
                null,
                null,
                this.HandleResult);
        }
    }
}
