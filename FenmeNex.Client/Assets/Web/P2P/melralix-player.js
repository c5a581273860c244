/*
 * Paddock Diffusion live player: hls.js (peer-assisted through p2p-media-loader when a swarm
 * and a private tracker are given), Plyr controls, and the status messages the window reads
 * (PaddockDiffusionWindow.ApplyPlayerStatus) posted through window.chrome.webview:
 *   initialized | origin | p2p-ready | p2p-active | ready | reconnecting | unavailable | access-denied
 *   xp-playing                                   every tick while the picture advances
 *   media-metrics|http|p2pIn|p2pOut|reconnects   whole bytes and counts
 *   p2p-diagnostic|bufferSeconds|unrestricted|relay|peers|errors|p2pIn
 * The playback token goes to the media origin only, as "Authorization: Bearer".
 */
(function (global) {
  'use strict';

  var ASSETS = 'https://melralix-assets.local/';
  var TICK_MS = 4000;               // the window counts playback as advancing for 12 s after xp-playing
  var UNAVAILABLE_AFTER = 3;        // consecutive failed (re)connections before "unavailable"
  var MAX_RETRY_MS = 30000;
  var ACCESS_RETRY_MS = 20000;      // retry with the same token if no new one arrives

  function post(message) {
    var webview = global.chrome && global.chrome.webview;
    if (!webview) return;
    try { webview.postMessage(String(message)); } catch (error) { /* host gone */ }
  }

  function originOf(value, protocol) {
    if (typeof value !== 'string' || !value) return null;
    try {
      var url = new URL(value);
      return url.protocol === protocol && !url.username && !url.password ? url.origin : null;
    } catch (error) { return null; }
  }

  function whole(value) { return String(Math.max(0, Math.floor(value || 0))); }

  function start(options) {
    options = options || {};
    var Hls = global.Hls, Plyr = global.Plyr, policy = global.MelralixMediaPolicy;
    if (!Hls || !Plyr || !policy) throw new Error('Player scripts are missing.');
    if (!Hls.isSupported()) throw new Error('Media Source Extensions are unavailable.');
    var source = options.source;
    var mediaOrigin = originOf(source, 'https:');
    if (!mediaOrigin) throw new Error('An HTTPS source is required.');

    var token = typeof options.token === 'string' ? options.token : '';
    var tracker = originOf(options.tracker, 'wss:') ? options.tracker : '';
    var swarm = typeof options.swarm === 'string' ? options.swarm.trim() : '';
    var iceServers = (Array.isArray(options.iceServers) ? options.iceServers : []).filter(function (server) {
      return server && (typeof server.urls === 'string' || Array.isArray(server.urls));
    });
    var p2p = global.p2pml && global.p2pml.hlsjs;
    var p2pEvents = (global.p2pml && global.p2pml.core && global.p2pml.core.Events) || {};
    var usePeers = false;
    try { usePeers = Boolean(swarm && tracker && p2p && p2p.Engine.isSupported()); } catch (error) { /* no WebRTC */ }
    var unrestricted = options.uploadAllowed === true;
    var relay = policy.relayAllowed(unrestricted);

    var video = document.getElementById('video');
    var stateBox = document.getElementById('state');
    var stateText = stateBox && stateBox.querySelector('span');
    var retryButton = document.getElementById('retry');

    var plyr = new Plyr(video, {
      controls: ['play-large', 'play', 'mute', 'volume'], settings: [],
      iconUrl: ASSETS + 'plyr.svg', blankVideo: '', muted: true, clickToPlay: true,
      fullscreen: { enabled: false }, storage: { enabled: false }, keyboard: { focused: true, global: false },
      i18n: { play: 'Lecture', playLarge: 'Lecture', pause: 'Pause', mute: 'Couper le son', unmute: 'Activer le son', volume: 'Volume' }
    });

    var hls = null, engine = null, destroyed = false, accessDenied = false, authFailed = false;
    var retryTimer = 0, failures = 0, mediaRecoveries = 0, lastStatus = '', lastTime = -1;
    var peers = new Set();
    var counters = { http: 0, p2pIn: 0, p2pOut: 0, reconnects: 0, errors: 0 };

    function status(value) {
      if (value === lastStatus) return;
      lastStatus = value;
      post(value);
    }
    function modeStatus() { return engine ? (peers.size > 0 ? 'p2p-active' : 'p2p-ready') : 'origin'; }
    function refreshMode() {
      if (lastStatus === 'origin' || lastStatus === 'p2p-ready' || lastStatus === 'p2p-active') status(modeStatus());
    }
    // While the page's message shows, Plyr's large play button would sit on it.
    function largePlay(visible) {
      var button = plyr.elements && plyr.elements.container && plyr.elements.container.querySelector('.plyr__control--overlaid');
      if (button) button.style.display = visible ? '' : 'none';
    }
    function showState(text, canRetry) {
      if (!stateBox) return;
      if (stateText) stateText.textContent = text;
      if (retryButton) retryButton.hidden = !canRetry;
      stateBox.hidden = false;
      largePlay(false);
    }
    function hideState() {
      if (stateBox) stateBox.hidden = true;
      largePlay(true);
    }

    // Every HTTP request of hls.js and of the P2P engine passes here (hls.js 0.14 calls it
    // before open(), p2p-media-loader after). A 401/403 answered to the current token means
    // access was withdrawn; one answered to a token replaced since is left to the retries.
    function xhrSetup(xhr, url) {
      if (xhr.readyState === 0) xhr.open('GET', url, true);
      var sent = token;
      if (sent && originOf(url, 'https:') === mediaOrigin) xhr.setRequestHeader('Authorization', 'Bearer ' + sent);
      xhr.addEventListener('loadend', function (event) {
        if (destroyed) return;
        counters.http += event.loaded > 0 ? event.loaded : 0;
        if ((xhr.status === 401 || xhr.status === 403) && sent === token && !accessDenied) {
          authFailed = true;
          setTimeout(denyAccess, 0);
        }
      });
    }

    function watchEngine(current) {
      function on(name, fallback, handler) {
        current.on(p2pEvents[name] || fallback, function () { if (current === engine) handler.apply(null, arguments); });
      }
      on('PeerConnect', 'peer_connect', function (peer) { peers.add(peer.id); refreshMode(); });
      on('PeerClose', 'peer_close', function (peerId) { peers.delete(peerId); refreshMode(); });
      on('PieceBytesDownloaded', 'piece_bytes_downloaded', function (method, bytes) { if (method === 'p2p') counters.p2pIn += bytes; });
      on('PieceBytesUploaded', 'piece_bytes_uploaded', function (method, bytes) { counters.p2pOut += bytes; });
      on('SegmentError', 'segment_error', function () { counters.errors++; });
    }

    function createHls() {
      var config = {
        enableWorker: true, liveSyncDurationCount: usePeers ? 7 : 3,
        manifestLoadingMaxRetry: 2, levelLoadingMaxRetry: 3, fragLoadingMaxRetry: 4, xhrSetup: xhrSetup
      };
      if (usePeers) {
        try {
          engine = new p2p.Engine({
            loader: {
              trackerAnnounce: [tracker], rtcConfig: { iceServers: iceServers }, consumeOnly: !relay,
              httpDownloadProbabilitySkipIfNoPeers: true, xhrSetup: xhrSetup
            },
            segments: { swarmId: swarm }
          });
          config.loader = engine.createLoaderClass();
          watchEngine(engine);
        } catch (error) { engine = null; }
      }
      hls = new Hls(config);
      if (engine) p2p.initHlsJsPlayer(hls);   // follows the playing fragment; destroys the engine with hls
      hls.on(Hls.Events.MANIFEST_PARSED, onManifest);
      hls.on(Hls.Events.FRAG_LOADED, function () { failures = 0; });
      hls.on(Hls.Events.ERROR, onError);
      hls.loadSource(source);
      hls.attachMedia(video);
    }

    function teardown() {
      var old = hls;
      hls = null;
      engine = null;
      peers.clear();
      if (old) try { old.destroy(); } catch (error) { /* already gone */ }
    }

    function load() {
      clearTimeout(retryTimer);
      retryTimer = 0;
      if (destroyed) return;
      accessDenied = authFailed = false;
      mediaRecoveries = 0;
      teardown();
      createHls();
    }

    function onManifest() {
      status(modeStatus());
      policy.autoplay(video).then(function (result) {
        if (destroyed || result !== 'blocked') return;
        hideState();
        status('ready');
      });
    }

    function onError(event, data) {
      if (destroyed || !data) return;
      counters.errors++;
      if (!data.fatal) return;
      var current = hls;
      // Deferred: the failed request's loadend (which notes a 401/403) has run by then.
      setTimeout(function () {
        if (destroyed || accessDenied || authFailed || current !== hls) return;
        if (data.type === Hls.ErrorTypes.MEDIA_ERROR && mediaRecoveries < 2) {
          if (++mediaRecoveries === 2) hls.swapAudioCodec();
          hls.recoverMediaError();
          return;
        }
        scheduleReconnect();
      }, 0);
    }

    function denyAccess() {
      if (destroyed || accessDenied) return;
      accessDenied = true;
      clearTimeout(retryTimer);
      teardown();
      status('access-denied');
      showState('Vérification de l’accès au direct…', false);
      retryTimer = setTimeout(load, ACCESS_RETRY_MS);
    }

    function scheduleReconnect() {
      if (destroyed || retryTimer) return;
      teardown();
      failures++;
      counters.reconnects++;
      var unavailable = failures >= UNAVAILABLE_AFTER;
      status(unavailable ? 'unavailable' : 'reconnecting');
      showState(unavailable ? 'Direct indisponible. Nouvelle tentative automatique…' : 'Reconnexion au direct…', unavailable);
      retryTimer = setTimeout(load, Math.min(MAX_RETRY_MS, 1000 * Math.pow(2, failures)));
    }

    function retryNow() {
      if (destroyed || accessDenied) return;
      showState('Connexion au direct…', false);
      load();
    }

    function bufferAhead() {
      var ranges = video.buffered, time = video.currentTime;
      for (var i = 0; i < ranges.length; i++)
        if (ranges.start(i) <= time + 0.1 && time <= ranges.end(i)) return ranges.end(i) - time;
      return 0;
    }

    function tick() {
      if (destroyed) return;
      var time = video.currentTime;
      if (!video.paused && !video.ended && time !== lastTime) post('xp-playing');
      lastTime = time;
      post('media-metrics|' + [counters.http, counters.p2pIn, counters.p2pOut, counters.reconnects].map(whole).join('|'));
      post('p2p-diagnostic|' + [bufferAhead().toFixed(1), unrestricted ? 1 : 0, engine && relay ? 1 : 0,
        peers.size, whole(counters.errors), whole(counters.p2pIn)].join('|'));
    }

    video.addEventListener('playing', function () {
      if (destroyed) return;
      failures = 0;
      hideState();
      status(modeStatus());
    });
    if (retryButton) retryButton.addEventListener('click', retryNow);
    var onOnline = function () { if (failures > 0 && retryTimer) retryNow(); };
    global.addEventListener('online', onOnline);
    var stopKeepLive = policy.keepLive(video, function () { return hls ? hls.liveSyncPosition : null; });
    var ticker = setInterval(tick, TICK_MS);

    if (stateBox && !stateBox.hidden) largePlay(false);
    post('initialized');
    load();

    return {
      updateToken: function (value) {
        if (destroyed || typeof value !== 'string' || !value) return false;
        token = value;
        if (accessDenied) load();
        return true;
      },
      destroy: function () {
        if (destroyed) return;
        destroyed = true;
        clearTimeout(retryTimer);
        clearInterval(ticker);
        global.removeEventListener('online', onOnline);
        stopKeepLive();
        teardown();
        try { plyr.destroy(); } catch (error) { /* page is unloading */ }
      }
    };
  }

  global.MelralixPlayer = Object.freeze({ start: start });
})(window);
