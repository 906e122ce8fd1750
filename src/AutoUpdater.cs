/*
 * Checks for ClickOnce updates in the background, installs them and offers a restart. The
 * constructor takes the current deployment and subscribes both completion handlers. Execute starts
 * an asynchronous check. When that check finds an update, its handler starts UpdateAsync, and the
 * update's completion handler asks the user whether to restart. Each step goes ahead only on a
 * result that was neither cancelled nor failed.
 */
using System.Windows;

namespace HmSkClock
{
    // アップデート用のユーティリティ関数
    class AutoUpdater
    {
        // アプリケーションデプロイメントのインスタンスを取得
        private System.Deployment.Application.ApplicationDeployment AppDeployment { get; set; }

        // コンストラクタ
        public AutoUpdater()
        {
            // インスタンスを生成し、生成時と更新時に発生するイベントにコールバックを登録しておく
            AppDeployment = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
            // The handlers are attached once per instance, so every later CheckForUpdateAsync or
            // UpdateAsync call on this deployment reports back through them.
            AppDeployment.CheckForUpdateCompleted += new System.Deployment.Application.CheckForUpdateCompletedEventHandler(onCheckForUpdateCompleted);
            AppDeployment.UpdateCompleted += new System.ComponentModel.AsyncCompletedEventHandler(onUpdateCompleted);
        }

        // アップデートが完了した時に呼び出されるコールバック
        private void onUpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // エラーが発生した場合や、キャンセルした場合は何もしない
            if (!e.Cancelled && e.Error == null)
            {
                // 再起動のダイアログを表示
                var result = MessageBox.Show(
                "新しいバージョンのひまさクロックが使用できます。新しいバージョンを使用するには再起動する必要があります。再起動しますか?",
                "確認",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
                );
                // Choosing No keeps the old version running for now; the downloaded update is used
                // on the next launch.
                if (result == MessageBoxResult.Yes)
                {
                    // Shutdown only queues the application's exit, so the Restart below still
                    // runs and launches the updated version through the ClickOnce deployment.
                    Application.Current.Shutdown();
                    // 再起動
                    System.Windows.Forms.Application.Restart();
                }
            }
        }

        // アップデートの確認が完了した時に呼び出されるコールバック
        private void onCheckForUpdateCompleted(object sender, System.Deployment.Application.CheckForUpdateCompletedEventArgs e)
        {
            // アップデートの確認でアップデート対象が見つかった場合はアップデート処理を実行
            if (!e.Cancelled && e.Error == null && e.UpdateAvailable)
            {
                // Downloads and applies the update without blocking; the outcome arrives in
                // onUpdateCompleted.
                AppDeployment.UpdateAsync();
            }
        }

        // アップデートが公開された場所でアップデートを確認して行う
        public void Execute()
        {
            // Skips the check when the app is not running as a ClickOnce install, for example when
            // started straight from a build folder.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                AppDeployment.CheckForUpdateAsync();
            }
        }
    }
}
