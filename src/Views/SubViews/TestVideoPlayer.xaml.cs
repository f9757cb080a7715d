using LorbeTo.Services.CIServices;
using System.Threading.Tasks;

namespace LorbeTo.Views.SubViews;

public partial class TestVideoPlayer : ContentPage
{
    private readonly ILoadingService _loading;   // ✅ 로딩 서비스

    private string _srcUrlDyanamic { get; set; }   // ✅ 동적으로 URL 저장

    public TestVideoPlayer(string srcUrl)
    {
        InitializeComponent();

        _loading = new LoadingService();              // ✅ 생성자에서 초기화

        this.ShowWithDelay(srcUrl);             // 2초 출력 대기 
    }

    /// <summary>
    /// async void, so the constructor returns before the page loads and exceptions here are not
    /// observed by the caller. The Navigating handler is attached only after the first two-second
    /// wait, so links followed earlier are not filtered.
    /// </summary>
    private async void ShowWithDelay(string srcUrl)
    {
        // ✅ 로딩 표시
        await _loading.Show();                        // ✅ 로딩 표시

        webView.Source = srcUrl;
        await Task.Delay(2000);               // ✅ 2초 대기

        // ✅ 실제 작업 종료 후 로딩 닫기
        _loading.Dispose();                                // ✅ 로딩 닫기


        // ✅ WebView 링크 클릭 이벤트 처리
        webView.Navigating += async (sender, e) =>
        {
            var url = e.Url;


            // Matches by prefix, so the course-details page with any query string also shows the
            // loader. Every other URL falls through to the block list, and anything not listed
            // there navigates normally.
            if (url.StartsWith("https://courses.example/course-details-show.aspx"))
            {
                await _loading.Show();                        // ✅ 로딩 표시
                await Task.Delay(2000);               // ✅ 2초 대기

                // ✅ 실제 작업 종료 후 로딩 닫기
                _loading.Dispose();
            }
            else
            {
                // 예: 특정 URL 차단
                if (url.StartsWith("https://wa.me/") ||
                url.StartsWith("http://www.facebook.com/") ||
                url.StartsWith("https://twitter.com/") ||
                url.StartsWith("mailto:") ||
                url.StartsWith("https://sharer.kakao.com/") ||
                url.StartsWith("https://www.youtube.com/watch") ||
                url.StartsWith("https://www.youtube.com/channel"))
                {
                    
                    // Cancelling keeps the web view on the current page.
                    e.Cancel = true; // 이동 막기
                }
            }

        };
    }

}
