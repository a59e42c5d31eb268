namespace PlaceholderQRCode { class P {} }
