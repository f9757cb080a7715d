using System;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LorbeTo.Views.SubViews;

public partial class PaymentPage : ContentPage
{
    /// <summary>
    /// Gateway order id passed to the constructor; the same value is written into the script as
    /// order_id for the checkout options.
    /// </summary>
    private string _rzpOrderId { get; set; }
    /// <summary>
    /// App-side order identifier that never reaches the web page; it is handed to PaymentResultPage
    /// with the callback URI so the result screen can link the payment to it.
    /// </summary>
    private string _orderGuid { get; set; }
    /// <summary>
    /// Resolved from the static service provider rather than injected, because callers build this
    /// page with plain arguments.
    /// </summary>
    private readonly IConfiguration _configuration;

    /// <summary>
    /// The amount string is used twice in the script without conversion: as the displayed text
    /// after "Rs. " and as the checkout amount, so "49900" shows as "Rs. 49900" and is sent as
    /// 49900. Name, email and contact go through JavaScriptStringEncode so a quote or backslash in
    /// them cannot end the single-quoted script strings early.
    /// </summary>
    public PaymentPage(string orderGuid, string amount, string orderId, string customerName, string customerEmail, string customerContact)
    {
        // Must run first so that paymentWebView and overlay exist before Source and the Navigating
        // handler are set on them.
        InitializeComponent();
        _orderGuid = orderGuid;
        // GetService returns null when IConfiguration is not registered, and the indexer on the
        // next line would then throw.
        _configuration = MauiProgram.Services.GetService<IConfiguration>();
        // A missing RP_KEY_ID entry gives null, which interpolates as nothing inside the script's
        // key string.
        string? RP_KEY_ID = _configuration["RP_KEY_ID"];
        _rzpOrderId = orderId;
        // In this $@ string, doubled braces become literal CSS/JS braces, single braces insert C#
        // values, and doubled quotes become one quote. In the script, the amount is displayed at
        // load. Clicking the button suppresses the default action and calls initiatePayment, which
        // builds the options and opens checkout. The success handler leaves the page by navigating
        // to the custom scheme, which is the only route by which results reach the app.
        paymentWebView.Source = new HtmlWebViewSource
        {
            Html = $@"
            <html>
                <head>
                    <title>Razorpay Payment</title>
                    <style>
                        #rzp-button1-div {{
                            width: 100%;
                            height: 100vh;
                            display: flex;
                            flex-direction:column;
                            align-items: center;
                            justify-content: center;
                            
                        }}
                     #rzp-button1 {{
    padding: 10px 40px;
    background-color: #fff;
    border-radius: 15px;
    color: #FFB901;
    border: none;
    cursor: pointer;
    font-size: 16px;
    outline: none;
    margin-top:20px;
    border:3px solid #FFB901;
 }}

                    body {{
                          background: black;
                          height:100vh;
                          align-items: center;
                          justify-content: center;
                      }}
                      .new-flex{{
                          background: black;
                          border-radius:12px;
                          margin:10px;
                      }}
                          .new-flex h6{{
                              font-size:18px;
                          }}
                          .button-3 {{
                              appearance: none;
                              background-color: #2EA44F;
                              border: 1px solid rgba(27, 31, 35, .15);
                              border-radius: 6px;
                              box-shadow: rgba(27, 31, 35, .1) 0 1px 0;
                              box-sizing: border-box;
                              color: #fff;
                              cursor: pointer;
                              display: inline-block;
                              font-family: -apple-system,system-ui,""Segoe UI"",Helvetica,Arial,sans-serif,""Apple Color Emoji"",""Segoe UI Emoji"";
                              font-size: 14px;
                              font-weight: 600;
                              line-height: 20px;
                              padding: 6px 16px;
                              position: relative;
                              text-align: center;
                              text-decoration: none;
                              user-select: none;
                              -webkit-user-select: none;
                              touch-action: manipulation;
                              vertical-align: middle;
                              white-space: nowrap;
                          }}
                      .button-3:focus:not(:focus-visible):not(.focus-visible) {{
                          box-shadow: none;
                          outline: none;
                      }}
                      .button-3:hover {{
                          background-color: #2C974B;
                      }}
                      .button-3:focus {{
                          box-shadow: rgba(46, 164, 79, .4) 0 0 0 3px;
                          outline: none;
                      }}
                      .button-3:disabled {{
                          background-color: #94D3A2;
                          border-color: rgba(27, 31, 35, .1);
                          color: rgba(255, 255, 255, .8);
                          cursor: default;
                      }}
                      .button-3:active {{
                          background-color: #298E46;
                          box-shadow: rgba(20, 70, 32, .2) 0 1px 0 inset;
                      }}
                     .pay-card {{
      display: flex;
      align-items: center;
      justify-content: center;
      padding:50px 0px;
      height: 100%;
      width: 100%;
  }}
  .pay-content {{
      background: #363535;
      padding: 20px;
      border-radius: 12px;
      text-align: center;
      width: 500px;
      box-shadow: rgba(100, 100, 111, 0.2) 0px 7px 29px 0px;
  }}
    .pay-content p{{
    color:#eee;
    }}
  
 #amountDisplay{{
font-size:26;
font-weight:bold;
margin:0;
color:green;
}}
#amountHead{{
font-size:16;
font-weight:bold;
margin:5px;
color:#fff;
}}
#applogo{{
padding: 15px;
border-radius: 12px;
        width:150px;
        
margin:10px;
}}

                    </style>
                </head>                    
                <body>
          <div id='rzp-button1-div'>
<div class='pay-card'>
<div class='pay-content'>
                       <img id='applogo' src='https://www.courses-portal.example/assets/img/logo-white.png'/>
                       <h5 id='amountHead'>TOTAL AMOUNT</h5>
                       <h3 id='amountDisplay'></h3>
                        <button id='rzp-button1'>Pay Now</button>
<p class='mt-4'>Please do not close the app or press the back button while the payment is being processed.<br> Interrupting the process may result in an incomplete transaction.<br> Thank you for your patience!

</p>



</div>

</div>
                    </div>
                    <script src='https://checkout.razorpay.com/v1/checkout.js'></script>
                    <script>
                        var key = '{RP_KEY_ID}';
                        var amount = '{amount}';
                        var username = '{HttpUtility.JavaScriptStringEncode(customerName)}';
                        var email = '{HttpUtility.JavaScriptStringEncode(customerEmail)}';
                        var contact = '{HttpUtility.JavaScriptStringEncode(customerContact)}';
                        var orderId = '{orderId}';
                        var description = 'Test Transaction';
                        var formattedAmount = 'Rs. '+(amount); // Assuming 'amount' is in paise

                        document.getElementById('amountDisplay').textContent = formattedAmount;

                        function initiatePayment() {{
                            var options = {{
                                'key': key,
                                'amount': amount,
                                'currency': 'INR',
                                'name': 'BririFen',
                                'description': description,
                                'image': 'https://www.courses-portal.example/assets/img/logo-white.png',
                                'order_id': orderId,
                                'handler': function (response) {{
                                    window.location.href = 'myapp://payment-complete?payment_id=' + response.razorpay_payment_id + '&order_id=' + response.razorpay_order_id + '&signature=' + response.razorpay_signature;
                                }},
                                'prefill': {{
                                    'name': username,
                                    'email': email,
                                    'contact': contact
                                }},
                                'notes': {{
                                    'address': 'Courses Provider'
                                }},
                                'theme': {{
                                    'color': '#efbe2b'
                                }}
                            }};
                            var rzp1 = new Razorpay(options);
                            rzp1.open();
                        }}

                        document.getElementById('rzp-button1').onclick = function(e) {{
                            e.preventDefault();
                            initiatePayment();
                        }}
                    </script>
                </body>
            </html>"
        };

        // Navigating fires for every navigation in the WebView, including loads made by the
        // checkout script; only URLs with the custom scheme prefix are acted on, and all others
        // pass through untouched.
        paymentWebView.Navigating += async (sender, e) =>
        {
            if (e.Url.StartsWith("myapp://payment-complete"))
            {
                try
                {
                    // Hiding the WebView and showing the overlay before the push keeps the
                    // checkout page from being tapped again while the result page loads.
                    paymentWebView.IsVisible = false;
                    overlay.IsVisible = true;
                    // The whole URI, query included, is passed on undecoded; a malformed URL
                    // throws here and falls into the catch below.
                    Uri uri = new Uri(e.Url);
                    await Navigation.PushAsync(new PaymentResultPage(_orderGuid, uri));
                }
                catch (Exception ex)
                {
                    // The exception details are discarded; the user only sees a generic alert.
                    _ = ex;
                    await DisplayAlert("Mesaage", "An error accured while navigating click Ok to go to Dashbord", "OK");
                    // Pops this page through the Shell navigation stack, returning to whichever
                    // page lies beneath it.
                    await Shell.Current.Navigation.PopAsync();
                }


                finally
                {
                    // Runs after either a successful push or the alert-and-pop, so the overlay is
                    // always cleared, while the WebView stays hidden in both cases.
                    overlay.IsVisible = false;
                }
            }
        };

    }



    /// <summary>
    /// Returning true marks the back press as handled, so the default pop does not happen. Because
    /// this override is synchronous and cannot await, the confirmation dialog is queued with
    /// BeginInvokeOnMainThread and runs after the method has already returned.
    /// </summary>
    [Obsolete("Use newMethod instead", true)]
        protected override bool OnBackButtonPressed()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Shell.Current shows the dialog on the active shell page; Yes pops this page,
                    // and No leaves the checkout open as it was.
                    bool answer = await Shell.Current.DisplayAlert("Cancel", "Are you sure you want to cancel?", "Yes", "No");
                    if (answer)
                    {
                        await Shell.Current.Navigation.PopAsync();
                    }
                });
                return true; // Prevent the default back button behavior
            }
            catch (Exception)
            {
                throw;
            }
        }
}
