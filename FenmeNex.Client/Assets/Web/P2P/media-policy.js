/*
 * Media policy of the Paddock Diffusion player page (loaded before melralix-player.js).
 * - Autoplay: the page's <video> starts muted (the autoplay every Chromium allows); when
 *   even that is refused the player shows its play button and reports "ready".
 * - Relay: peers may upload only when the host says the connection allows it and the
 *   browser is not in data-saver mode.
 * - Visibility: a live stream left behind while the window was hidden jumps back to the
 *   live edge when it is shown again.
 */
(function (global) {
  'use strict';

  var LIVE_DRIFT_SECONDS = 30;

  function relayAllowed(uploadAllowed) {
    var connection = global.navigator && global.navigator.connection;
    return uploadAllowed === true && !(connection && connection.saveData === true);
  }

  function tryPlay(video) {
    var attempt;
    try { attempt = video.play(); } catch (error) { return Promise.resolve('blocked'); }
    if (!attempt || typeof attempt.then !== 'function') return Promise.resolve(video.paused ? 'blocked' : 'playing');
    return attempt.then(function () { return 'playing'; }, function (error) {
      // AbortError: a newer load replaced this one and will try again.
      return error && error.name === 'AbortError' ? 'aborted' : 'blocked';
    });
  }

  // Resolves "playing", "aborted" or "blocked" (the viewer must press play). Keeps the
  // viewer's sound choice, and falls back to muted when sound is refused without a gesture.
  function autoplay(video) {
    return tryPlay(video).then(function (result) {
      if (result !== 'blocked' || video.muted) return result;
      video.muted = true;
      return tryPlay(video);
    });
  }

  // livePosition() returns the live edge in seconds, or a non-number while unknown.
  // Returns a function that removes the listener.
  function keepLive(video, livePosition) {
    function onVisibility() {
      if (document.visibilityState !== 'visible' || video.paused) return;
      var edge = livePosition();
      if (typeof edge === 'number' && isFinite(edge) && edge - video.currentTime > LIVE_DRIFT_SECONDS)
        video.currentTime = edge;
    }
    document.addEventListener('visibilitychange', onVisibility);
    return function () { document.removeEventListener('visibilitychange', onVisibility); };
  }

  global.MelralixMediaPolicy = Object.freeze({ relayAllowed: relayAllowed, autoplay: autoplay, keepLive: keepLive });
})(window);
