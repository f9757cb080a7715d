using Microsoft.AspNetCore.SignalR.Client;

namespace LorbeTo.Services
{
    /// <summary>
    /// Holds at most one hub connection at a time, for one booking, and raises
    /// PaymentStatusReceived for each status the hub pushes.
    /// </summary>
    public class SignalRService
    {
        private HubConnection _hubConnection;
        public event Action<string, string> PaymentStatusReceived;

        public async Task ConnectToPaymentHub(string bookingNo)
        {
            // Any earlier connection is stopped and disposed first, so switching bookings does not
            // leave an old handler raising events.
            if (_hubConnection is not null)
            {
                await Disconnect(); // Disconnect previous connection if exists
            }

            // The booking number is appended without escaping, so it must not contain characters
            // that are reserved in a URL.
            _hubConnection = new HubConnectionBuilder()
                .WithUrl("https://payments.example/paymentHub?bookingNo=" + bookingNo)
                .Build();

            _hubConnection.On<string, string>("ReceivePaymentStatus", (receivedBookingNo, status) =>
            {
                // Passes on the booking number the server sent, which subscribers can check
                // against the one they are waiting for. The handler runs on a SignalR thread, not
                // on the UI thread.
                PaymentStatusReceived?.Invoke(receivedBookingNo, status);
            });

            // A failed start is logged and rethrown, so the caller does not wait for statuses
            // that cannot arrive; _hubConnection keeps the connection that was not started, which
            // Disconnect disposes.
            try
            {
                await _hubConnection.StartAsync();
                Console.WriteLine("Connected to SignalR Hub for Booking No: " + bookingNo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to connect to SignalR: " + ex.Message);
                throw;
            }
        }

        public async Task Disconnect()
        {
            // Does nothing when there is no connection, so calling it twice is harmless.
            if (_hubConnection is not null)
            {
                await _hubConnection.StopAsync();
                await _hubConnection.DisposeAsync();
                // Cleared after disposal so the next connect does not reuse the disposed
                // connection.
                _hubConnection = null;
                Console.WriteLine("Disconnected from SignalR Hub");
            }
        }
    }
}
