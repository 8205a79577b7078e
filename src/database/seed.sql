-- First start: the four accounts (legacy SHA-256 hashes, replaced at start-up), one warehouse, one cashbox.
INSERT INTO users (username, password_hash, full_name, role) VALUES
    ('admin', '240be518fabd2724ddb6f04eeb1da5967448d7e831c08c8fa822809f74c720a9', 'مدير النظام', 'admin'),
    ('pharmacist', '64ebd689c7105960f79409d18408b9788122cdb02965c1674703a0383c5c9c69', 'الصيدلي', 'pharmacist'),
    ('cashier', 'b4c94003c562bb0d89535eca77f07284fe560fd48a7cc1ed99f0a56263d616ba', 'الكاشير', 'cashier'),
    ('accountant', '4d393ec34c3c6a875b95e66df5e6d6fc09efc33d66f12e3e98afca347d6b7638', 'المحاسب', 'accountant');

INSERT INTO warehouses (name) VALUES ('المخزن الرئيسي');

INSERT INTO cashboxes (name, type, current_balance) VALUES ('الصندوق الرئيسي', 'نقدي', 0);
